using Avalonia.Threading;

namespace Tordeza.Tests;

public static class Ui
{
    /// <summary>
    /// Lets the UI thread run until the condition holds, or fails after the timeout.
    /// </summary>
    public static async Task WaitFor(Func<bool> condition, int seconds = 15)
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > until)
                throw new TimeoutException("The condition did not hold in time.");
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
    }
}
