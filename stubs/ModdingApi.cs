/*
 * Stand-in for the game's modding API, which no registry serves: the wait for the game manager's
 * start and the mod console, which here is standard output.
 */
using System;

public static class ETGModMainBehaviour
{
    /// <summary>
    /// Calls back when the game manager starts, or at once if it has started already.
    /// </summary>
    public static void WaitForGameManagerStart(Action<GameManager> callback)
    {
        if (GameManager.Instance != null)
        {
            callback(GameManager.Instance);
        }
        else
        {
            GameManager.Started += callback;
        }
    }
}

public static class ETGModConsole
{
    /// <summary>
    /// Writes the text, colour tags and all, as a line of the console.
    /// </summary>
    public static void Log(string text)
    {
        Console.WriteLine(text);
    }
}
