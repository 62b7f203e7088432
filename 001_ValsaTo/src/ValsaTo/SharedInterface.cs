using Xamarin.Forms;

namespace ValsaTo
{
    /// <summary>
    /// Общего вида для всех проэктов Android и IOS
    /// </summary>
    public delegate void DeltaChangedCallbackFunc();
    public delegate void DialogCallbackFunc();
    public delegate void WaitCallbackFunc();
    /// <summary>
    /// Returns a task that the wait screen can await, unlike the void callbacks above.
    /// </summary>
    public delegate System.Threading.Tasks.Task WaitCallbackTask();
}
