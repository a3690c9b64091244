/// <summary>
/// Receiver of Engine.StartTimer(seconds, listener, timerId): timerReady gets the id the timer was
/// started with once its time has passed.
/// </summary>
public interface TimerListener
{
    void timerReady(string timerId);
}
