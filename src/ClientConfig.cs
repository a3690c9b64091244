/*
 * Holds client-wide UI colors and links as static fields: text colors by message source,
 * alpha-only tints, medal-style font colors, chip colors and a rarity palette. It also provides
 * the store pages and the game server address. Every field is a mutable static, so an assignment
 * anywhere changes the value for every later reader.
 */
using UnityEngine;

public static class ClientConfig {


	//Text colors
	public static Color developerFontColor =  new Color(0.8745098f,0.49019608f, 0.078431375f,1f);
	public static Color eventFontColor = new Color(0.14117648f, 0.8901961f, 0.7254902f, 1f);
	public static Color userFontColor = new Color(0.83137256f, 0.7254902f, 0.43529412f,1f);
	public static Color normalTextColor = new Color(0.8980392f, 0.9764706f, 0.99607843f, 1f);

	//Tint colors
	public static Color normal = new Color( 1f, 1f, 1f,1f);
	/// <summary>
	/// Tints keep RGB at white and vary only alpha, so they change opacity without shifting hue.
	/// </summary>
	public static Color halfVisible = new Color( 1f, 1f, 1f,0.5f);
	public static Color hidden = new Color( 1f, 1f, 1f,0f);

	//Special colors
	public static Color playerFontColor = new Color(0.003921569f, 0.7019608f, 0.44705883f, 1f);
	/// <summary>
	/// Gold, silver and bronze font colors are kept together as one ranked set.
	/// </summary>
	public static Color goldFontColor = new Color(0.90588236f, 0.6039216f, 0.078431375f, 1f);
	public static Color silverFontColor = new Color(0.5529412f, 0.6509804f, 0.6392157f, 1f); 
	public static Color bronzeFontColor = new Color(0.62352943f, 0.3254902f, 0.03529412f, 1f);
	public static Color chip2dPlayer = new Color(0.0f, 0.5882353f, 1f, 1f); //0096ff
	public static Color chip2dOpponent = new Color(0.88235295f, 0f, 0f, 1f); //e10000

	/// <summary>
	/// Four entries indexed by rarity from 0 to 3. Any other index throws IndexOutOfRangeException.
	/// </summary>
	public static Color[]  chip2dRarityColors = new Color[]{ new Color(0.24313726f, 0.4117647f, 0.5686275f, 1f), //3e6991
															 new Color(0.003921569f, 0.58431375f, 0.1254902f, 1f), //019520
															 new Color(0.69803923f, 0.14901961f, 0.4117647f, 1f), //b22669
		 													 new Color(1f, 0.74509805f, 0.07450981f, 1f)}; //ffbe13
	public static Color disabled = new Color(0.9411765f, 0.4f, 0.4f, 1f); //F06666
	public static Color highlight = new Color(0.25490198f, 0.5411765f, 0.93333334f, 1f); //418AEE

	//Game server address from the GAME_SERVER_URL setting; null when it is not set
	public static string gameServerUrl { get { string url = System.Environment.GetEnvironmentVariable("GAME_SERVER_URL"); return string.IsNullOrEmpty(url) ? null : url; } }

	//Urls
	public static string iosStoreUrl = "http://studio.example/games/permia-duels";
	/// <summary>
	/// Store page opened on Android, alongside the iOS one above.
	/// </summary>
	public static string androidStoreUrl = "http://studio.example/games/permia-duels";

}
