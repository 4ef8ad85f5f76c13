/*
 * Tests the SMS Worker against an in-process Ismg.Gateway on loopback. SendMessage returns a
 * message id at once, and OnMessageReceived later reports each submission as a "SUBMIT" event with
 * a status and that id. Events arrive on other threads, so every handler locks its list and the
 * tests poll with TestSupport.WaitFor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Framework.Integration.SMIAS;
using Ismg;
using Xunit;

namespace Tests
{
    public class SmsTests
    {
        private static Worker NewWorker(Gateway gateway, string password)
        {
            // Both intervals are 0.05 so the worker's loops cycle quickly enough for the
            // five-second waits. The account "901234" matches the gateway's, and "10658888" later
            // appears as the submissions' SourceAddress.
            return new Worker("127.0.0.1", gateway.Port, "901234", password, "10658888", 2) { SendInterval = 0.05, ReceiveInterval = 0.05 };
        }

        [Fact]
        public void MessagesReachTheGatewayAndAreReportedSubmitted()
        {
            using (Gateway gateway = new Gateway("901234", "secret", 0))
            using (Worker worker = NewWorker(gateway, "secret"))
            {
                List<string> events = new List<string>();
                worker.OnMessageReceived += (a, b, c) => { lock (events) events.Add(a + "|" + b + "|" + c); };
                string one = worker.SendMessage("13800000001", "hello");
                // A comma-separated destination list becomes one submission with two destinations,
                // as got[1] confirms.
                string many = worker.SendMessage("13800000002,13800000003", "你好", "1");
                Assert.NotEqual(one, many);
                Assert.True(TestSupport.WaitFor(() => { lock (events) return events.Count >= 2; }, 5));
                Assert.Equal(new[] { "SUBMIT|1|" + one, "SUBMIT|1|" + many }, events);
                worker.Logout("test");
                // After Logout the next message still reaches the gateway, so the worker connects
                // again without being asked.
                string again = worker.SendMessage("13800000004", "again");
                Assert.True(TestSupport.WaitFor(() => { lock (events) return events.Count >= 3; }, 5));
                Assert.Equal("SUBMIT|1|" + again, events[2]);
                string unsendable = worker.SendMessage("13800000005", "fee", "256");
                Assert.True(TestSupport.WaitFor(() => { lock (events) return events.Count >= 4; }, 5));
                // With fee "256" the test expects status -1 instead of 1 for that id.
                Assert.Equal("SUBMIT|-1|" + unsendable, events[3]);
                Submission[] got = gateway.Submissions;
                Assert.Equal(new[] { "13800000001" }, got[0].Destinations);
                Assert.Equal("hello", got[0].Content);
                Assert.Equal(new[] { "13800000002", "13800000003" }, got[1].Destinations);
                Assert.Equal("你好", got[1].Content);
                Assert.Equal(1, got[1].FeeType);
                Assert.Equal("10658888", got[1].SourceAddress);
            }
        }

        [Fact]
        public void RefusedLoginIsReportedAndResetAndDisposeHandBackTheQueue()
        {
            using (Gateway gateway = new Gateway("901234", "secret", 0))
            {
                // Not in a using block, so the test can call Dispose itself and then check
                // OnWorkerClosing.
                Worker worker = NewWorker(gateway, "wrong");
                List<string> events = new List<string>();
                Queue closing = null;
                worker.OnMessageReceived += (a, b, c) => { lock (events) events.Add(a + "|" + b); };
                worker.OnWorkerClosing += q => closing = q;
                string id = worker.SendMessage("13800000001", "hello");
                Assert.True(TestSupport.WaitFor(() => { lock (events) return events.Contains("SUBMIT|-1"); }, 5));
                // Reset hands back the queue that still holds the unsent message; each entry is a
                // string array whose index 1 is the message id.
                Queue left = worker.Reset();
                Assert.Equal(id, ((string[])left.Peek())[1]);
                worker.Dispose();
                // Dispose raises OnWorkerClosing with the same queue object Reset returned, still
                // holding one entry, and nothing reached the gateway.
                Assert.Same(left, closing);
                Assert.Single(closing);
                Assert.Empty(gateway.Submissions);
            }
        }

        [Fact]
        public void DeliveryFromTheGatewayIsRaisedWhileReceiving()
        {
            using (Gateway gateway = new Gateway("901234", "secret", 0))
            using (Worker worker = NewWorker(gateway, "secret"))
            {
                string got = null;
                // The handler throws on the content "fail" so the test can check that a later
                // delivery is still raised.
                worker.OnMessageReceived += (a, b, c) => { got = a + "|" + b + "|" + c; if (c == "fail") throw new InvalidOperationException(c); };
                worker.BeginReceiveMessage();
                // The test expects Deliver to return 1 once the worker is receiving.
                Assert.Equal(1, gateway.Deliver("13800000009", "10658888", "回复 ok"));
                Assert.True(TestSupport.WaitFor(() => got != null, 5));
                Assert.Equal("13800000009|10658888|回复 ok", got);
                // a receiver that fails starts a new one
                gateway.Deliver("13800000009", "10658888", "fail");
                gateway.Deliver("13800000009", "10658888", "again");
                Assert.True(TestSupport.WaitFor(() => got.EndsWith("again"), 5));
            }
        }
    }
}
