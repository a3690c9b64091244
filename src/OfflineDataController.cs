/*
 * Saves and loads game data as BinaryFormatter files under Unity's persistentDataPath, with one
 * fixed file name for each kind of data. Every public method goes through the generic saveFile and
 * loadFile helpers. The battle log and tutorial loaders turn a missing or unreadable file into a
 * fresh default, while the other loaders return null.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;

public static class OfflineDataController
{
	/// <summary>
	/// Cap on stored battle log entries; addToBattlelogData keeps the list at or below this size.
	/// </summary>
	private static int maxNumberOfLogs = 20;

	public static void addToBattlelogData(LogItem item)
	{
		BattlelogData data = loadBattleLog();

		// Drops the oldest entries (index 0) until there is room for one more, so the saved list
		// never exceeds the cap: with 20 stored, one is removed and the new item makes 20 again.
		if(data.games.Count >= maxNumberOfLogs)
		{
			while(data.games.Count >= maxNumberOfLogs)
				data.games.RemoveAt(0);
		}

		data.games.Add(item);
		
		saveBattleLog(data);
	}

	public static void saveBattleLog(BattlelogData data)
	{
		saveFile<BattlelogData>("playerGamelog.dat", data);
	}
	
	public static BattlelogData loadBattleLog()
	{
		BattlelogData data = loadFile<BattlelogData>("playerGamelog.dat");

		if(data == null)
			data = new BattlelogData();

		// A file written without a games list deserializes with a null list; replacing it lets
		// callers add to it without a check.
		if(data.games == null)
			data.games = new System.Collections.Generic.List<LogItem>();

		return data;
	}
	
	public static void saveTutorialProgress(TutorialPart part, TutorialPhase phase)
	{
		TutorialData data = loadTutorialData();
		data.part = part;
		data.phase = phase;
		// Stored as UTC, so the saved time does not depend on the device's time zone.
		data.time = DateTime.UtcNow;
		saveTutorialData(data);
	}

	public static void saveTutorialData(TutorialData data)
	{
		saveFile<TutorialData>("tutorialData.dat", data);
	}
	
	public static TutorialData loadTutorialData()
	{
		TutorialData data = loadFile<TutorialData>("tutorialData.dat");
		
		// With no file or an unreadable one, tutorial progress starts at part None, phase Start.
		if(data == null)
		{
			data = new TutorialData();
			data.part = TutorialPart.None;
			data.phase = TutorialPhase.Start;
		}
		
		return data;
	}



	public static void saveCollection(DeckEditorModel data)
	{
		saveFile<DeckEditorModel>("playerCollection.dat", data);
	}
	
	public static DeckEditorModel loadCollection()
	{
		return loadFile<DeckEditorModel>("playerCollection.dat");
	}
	
	public static void savePlayer(Player data)
	{
		saveFile<Player>("playerData.dat", data);
	}
	
	public static Player loadPlayer()
	{
		return loadFile<Player>("playerData.dat");
	}
	
	public static void saveConfig(ServerMessageGameConfig data)
	{
		saveFile<ServerMessageGameConfig>("config.dat", data);
	}
	
	public static ServerMessageGameConfig loadConfig()
	{
		return loadFile<ServerMessageGameConfig>("config.dat");
	}

	private static void saveFile<T>(string filename, T data) where T : class
	{
		BinaryFormatter bf = new BinaryFormatter();
		FileStream file = null;
		try
		{
			// FileMode.Create truncates an existing file, so each save replaces the whole previous
			// content.
			file = File.Open(UnityEngine.Application.persistentDataPath+"/"+filename, FileMode.Create);
			bf.Serialize(file, data);
			file.Dispose();
		}
		catch
		{
			// Any failure while opening or serializing is swallowed after the stream is closed, so
			// callers get no sign that the save failed.
			if(file != null)
				file.Dispose();
		}
	}
	
	private static T loadFile<T>(string filename) where T : class,new()
	{
		T data = null;
		
		// Returns null when the file does not exist, and also when opening, deserializing or the
		// cast to T throws, since the catch only closes the stream.
		if (File.Exists(UnityEngine.Application.persistentDataPath+"/"+filename))
		{
			FileStream file = null;

			try
			{
				BinaryFormatter bf = new BinaryFormatter();
				file = File.Open(UnityEngine.Application.persistentDataPath+"/"+filename, FileMode.Open);
				data = (T)bf.Deserialize(file);
				file.Dispose();
			}
			catch
			{
				if(file != null)
					file.Dispose();
			}
		}
		return data;
	}
}
