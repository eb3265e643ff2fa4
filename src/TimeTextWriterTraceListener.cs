/*
 * Prefixes each WriteLine with the local time and a space when DateTime is set in
 * TraceOutputOptions; otherwise it writes like its base listener.
 */
using System;

namespace FenviVik
{
    using System.Diagnostics;

    class TimeTextWriterTraceListener : TextWriterTraceListener
    {
        public TimeTextWriterTraceListener(string fileName) : base(fileName) { }

        public override void WriteLine(string message)
        {
            if ((this.TraceOutputOptions & TraceOptions.DateTime) == TraceOptions.DateTime)
            {
                base.Write(DateTime.Now.ToString());
                base.Write(" ");
            }
            base.WriteLine(message);
        }
    }
}
