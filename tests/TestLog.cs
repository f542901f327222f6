using System.Collections.Generic;
using Talrator.EvraBex.Common.Utilities;

namespace Talrator.EvraBex.Tests
{
    /// <summary>Keeps what the code under test logs, so a test can read it.</summary>
    public class TestLog : LogHelper
    {
        public static readonly TestLog Instance = new TestLog();
        public readonly List<string> Lines = new List<string>();

        protected override void Write(LogLevel level, string message)
        {
            lock (Lines) Lines.Add(level + ": " + message);
        }
    }
}
