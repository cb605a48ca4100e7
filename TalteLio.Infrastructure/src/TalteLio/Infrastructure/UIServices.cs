using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace TalteLio.Infrastructure
{
  /// <summary>
  /// Contains UI specific methods that are shared by all components.
  /// </summary>
  public static class UIServices
  {
    #region Static Fields
    /// <summary>
    /// Guards against repeat calls, so only the first busy call starts a timer.
    /// </summary>
    static bool IsBusy;
    #endregion

    #region SetBusyState
    /// <overloads>
    /// Sets the busy state as busy.
    /// </overloads>
    /// <summary>
    /// Sets the busy state as busy.
    /// </summary>
    public static void SetBusyState()
    {
      SetBusyState(true);
    }

    /// <summary>
    /// Sets the busy state to busy or not busy.
    /// </summary>
    /// <param name="busy">if set to <c>true</c> the application is now busy.</param>
    static void SetBusyState(Boolean busy)
    {
      if (busy != IsBusy)
      {
        IsBusy = busy;
        Mouse.OverrideCursor = busy ? Cursors.Wait : null;
        if (IsBusy)
        {
          // The timer's constructor starts it, and the dispatcher keeps it alive. It fires only
          // once the dispatcher reaches idle priority, at least one second later.
          _ = new DispatcherTimer(
            TimeSpan.FromSeconds(1), DispatcherPriority.ApplicationIdle,
            dispatcherTimer_Tick,
            Application.Current.Dispatcher);
        }
      }
    }

    static void dispatcherTimer_Tick(object sender, EventArgs e)
    {
      DispatcherTimer dispatcherTimer = sender as DispatcherTimer;
      if (dispatcherTimer != null)
      {
        // Clears the wait cursor; stopping the timer keeps it from firing again.
        SetBusyState(false);
        dispatcherTimer.Stop();
      }
    }
    #endregion
  }
}
