/*
 * Each test gets a fresh LicenseServer, since xUnit builds a new class instance per test, and its
 * BaseUrl goes into WORDPRIRENIA0_LICENSE_API for LicenseService to use. The tests check that
 * activation is refused with the key and hardware id in the message, that the licence check
 * answers no, that with the variable unset no request is sent, and that a paid order's key is
 * still refused. Dispose clears the variable and stops the server.
 */
using System;
using LicenseServerStub;
using WordPRIRENIA0AddIn;
using Xunit;

namespace WordPRIRENIA0AddIn.Tests
{
    // Each test starts the licence/payment stand-in and points the add-in at it.
    public class LicenseTests : IDisposable
    {
        private readonly LicenseServer _server = new LicenseServer();

        public LicenseTests() { Environment.SetEnvironmentVariable("WORDPRIRENIA0_LICENSE_API", _server.BaseUrl); }

        public void Dispose()
        {
            // Clearing the variable first keeps later tests from calling a server that is already
            // stopped.
            Environment.SetEnvironmentVariable("WORDPRIRENIA0_LICENSE_API", null);
            _server.Dispose();
        }

        [Fact]
        public void ActivateWithKey_IsRefusedWithTheServersMessage()
        {
            LicenseStatusInfo info;
            string msg;
            // Activation is refused whether the flag is true or false, and the message names both
            // the key and this machine's hardware id.
            Assert.False(LicenseService.ActivateWithKey("CHVB-TEST-0001", true, out info, out msg));
            Assert.Contains("CHVB-TEST-0001", msg);
            Assert.Contains(LicenseService.GetHardwareId(), msg);
            Assert.False(info.IsActivated);
            Assert.False(LicenseService.ActivateWithKey("CHVB-TEST-0001", false, out info, out msg));
        }

        [Fact]
        public void Gate_AnswersNo()
        {
            string msg;
            Assert.False(LicenseService.EnsureOnlineLicenseValid(out msg));
            Assert.Contains(LicenseService.GetHardwareId(), msg);
        }

        [Fact]
        public void PlaceholderUrl_AsksNothingAndAnswersNo()
        {
            Environment.SetEnvironmentVariable("WORDPRIRENIA0_LICENSE_API", null);
            LicenseStatusInfo info;
            string msg;
            VietQrOrderInfo ord;
            // With the variable unset there is no online server, so every call below answers false
            // without asking.
            Assert.False(LicenseService.HasOnlineServer(null));
            Assert.False(LicenseService.EnsureOnlineLicenseValid(out msg));
            Assert.False(LicenseService.ActivateWithKey("CHVB-TEST-0001", true, out info, out msg));
            Assert.False(LicenseService.CreateVietQrOrder("PLAN_6M", "", out ord, out msg));
            // RequestCount of 0 shows none of the calls reached the server.
            Assert.Equal(0, _server.RequestCount);
            // The form still shows the local order for the plan.
            Assert.Equal(99000, LicenseService.BuildLocalFallbackOrder("PLAN_6M", "").AmountVnd);
        }

        [Fact]
        public void Order_StaysUnpaid_AndAPaidOrdersKeyIsStillRefused()
        {
            VietQrOrderInfo ord, latest;
            string err;
            Assert.True(LicenseService.CreateVietQrOrder("PLAN_1Y", "0900000000", out ord, out err));
            // The one-year plan costs 169000 VND.
            Assert.Equal(169000, ord.AmountVnd);
            Assert.True(LicenseService.CheckVietQrOrderStatus(ord.OrderCode, out latest, out err));
            Assert.NotEqual("PAID", latest.Status);

            // Only after MarkPaid does the status turn to PAID and carry a licence key.
            _server.MarkPaid(ord.OrderCode, "CHVB-PAID-0001");
            Assert.True(LicenseService.CheckVietQrOrderStatus(ord.OrderCode, out latest, out err));
            Assert.Equal("PAID", latest.Status);
            LicenseStatusInfo status;
            Assert.False(LicenseService.ActivateWithKey(latest.LicenseKey, true, out status, out err));
            // The refused key leaves the local status unactivated.
            Assert.False(LicenseService.GetCurrentStatus().IsActivated);
        }
    }
}
