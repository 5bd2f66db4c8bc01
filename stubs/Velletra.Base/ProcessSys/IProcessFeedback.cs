// Part of the stand-in for the absent Velletra.Base library.
using System;
using System.Threading;

namespace Velletra.Base.ProcessSys
{
    /// <summary>
    /// What a long-running process reports to and takes from its caller: progress, messages and a
    /// cancellation token.
    /// </summary>
    public interface IProcessFeedback
    {
        IProcessProgress Progress { get; }
        IProcessMessages Messages { get; }
        CancellationToken CancelToken { get; }
    }

    /// <summary>
    /// Progress through nested steps.
    /// </summary>
    public interface IProcessProgress
    {
        /// <summary>Starts a step; disposing the result ends it.</summary>
        IDisposable Push(ProgressStep step);

        /// <summary>Reports the current step at <c>current</c> out of <c>total</c>.</summary>
        void UpdateCurrentStep(float current, float total, string text);

        /// <summary>Reports the current step at <c>progress</c> (0 to 1).</summary>
        void UpdateCurrentStep(float progress, string text);
    }

    /// <summary>
    /// Messages from a process.
    /// </summary>
    public interface IProcessMessages
    {
        void Error(string message);
        void Info(string message);
        void Warning(string message);
        void Out(string category, string message);
    }
}
