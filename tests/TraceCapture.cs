/*
 * Hooks into Component.Tracer as a listener for its whole lifetime and gathers everything written
 * to it as text. The constructor registers the listener and Dispose unregisters it, so tests
 * should wrap it in using.
 */
using System.Diagnostics;
using System.Text;
using GenTool_CsDataServerDalvirenBase;

namespace Tests
{
    /// <summary>
    /// Collects what the component's tracer reports while it is not disposed.
    /// </summary>
    internal sealed class TraceCapture : TraceListener
    {
        /// <summary>
        /// Every access locks this builder, because tracing may come from other threads.
        /// </summary>
        private readonly StringBuilder mText = new StringBuilder();

        public TraceCapture()
        {
            Component.Tracer.Listeners.Add(this);
        }

        public string Text { get { lock (mText) return mText.ToString(); } }

        public override void Write(string message) { lock (mText) mText.Append(message); }

        public override void WriteLine(string message) { lock (mText) mText.AppendLine(message); }

        protected override void Dispose(bool disposing)
        {
            Component.Tracer.Listeners.Remove(this);
            base.Dispose(disposing);
        }
    }
}
