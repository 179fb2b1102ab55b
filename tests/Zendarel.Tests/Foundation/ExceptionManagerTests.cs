/*
 * Checks that ExceptionManager.Publish sends an exception to the console, to the installed logger,
 * or to both, and rethrows the same instance only when Throw is among the flags. ListLogger
 * records every exception it is handed so the test can count them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Zendarel.Exceptions;

namespace Zendarel.Tests.Foundation
{
    public class ExceptionManagerTests
    {
        private class ListLogger : IExceptionLogger
        {
            public readonly List<Exception> Logged = new List<Exception>();
            public void Log(Exception ex) { Logged.Add(ex); }
        }

        [Fact]
        public void PublishesToConsoleAndLoggerAndThrowsOnlyWhenAsked()
        {
            var logger = new ListLogger();
            // A GUID message means counting its occurrences in console output cannot match any
            // other text.
            var ex = new ZendarelException(Guid.NewGuid().ToString());
            var output = new StringWriter();
            TextWriter console = Console.Out;
            // Logger and the console writer are process-wide, so both are swapped here and
            // restored in finally.
            ExceptionManager.Logger = logger;
            Console.SetOut(output);
            try
            {
                ExceptionManager.Publish(ex, ExceptionPublishWays.Console);
                ExceptionManager.Publish(ex, ExceptionPublishWays.LogFile);
                ExceptionManager.Publish(ex);
                Assert.Same(ex, Assert.Throws<ZendarelException>(() => ExceptionManager.Publish(ex, ExceptionPublishWays.Log | ExceptionPublishWays.Throw)));
            }
            finally
            {
                Console.SetOut(console);
                ExceptionManager.Logger = null;
            }
            // Splitting on the message and subtracting one counts occurrences: two, from the
            // Console call and the call with no flags.
            Assert.Equal(2, output.ToString().Split(new[] { ex.Message }, StringSplitOptions.None).Length - 1);
            // Three logged copies come from LogFile, the call with no flags and Log combined with
            // Throw.
            Assert.Equal(3, logger.Logged.Count(e => e == ex));
        }
    }
}
