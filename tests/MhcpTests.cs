/* MhcpTests.cs
 * 
 * Tests of the update jobs against the station stand-in on 127.0.0.1.
 */

using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;
using AmtronUpdater.Stubs;

namespace AmtronUpdater.Tests
{
    [TestFixture]
    public class MhcpTests
    {
        private const String UserPin = "1234";
        private const String InstallationPin = "98765432";
        private const String StandInAddress = "127.0.0.1";

        private StationStandIn station;
        private String imageFile;

        [SetUp]
        public void StartStation()
        {
            // GetTempFileName creates an empty file, so the image comparison never reads a file
            // left by another test.
            imageFile = Path.GetTempFileName();
            station = new StationStandIn(UserPin, InstallationPin, "1.09", imageFile);
            station.Start();
        }

        [TearDown]
        public void StopStation()
        {
            station.Stop();
            File.Delete(imageFile);
        }

        [Test]
        public void UpdateSendsTheEmbeddedImageInBlocks()
        {
            Mhcp mhcp = new Mhcp(StandInAddress, InstallationPin);
            byte[] image;
            using (Stream stream = typeof(Mhcp).Assembly.GetManifestResourceStream("AmtronUpdater.AMTRON_HCC3_1.10.bin"))
            {
                image = new byte[stream.Length];
                stream.Read(image, 0, image.Length);
            }

            mhcp.SendInitRequest();
            // The image goes out in 512-byte pieces with a shorter last one; for 1300 bytes the
            // blocks hold 512, 512 and 276 bytes.
            for (int sent = 0; sent < image.Length; sent += 512)
            {
                mhcp.SendSwBlock(Convert.ToBase64String(image, sent, Math.Min(512, image.Length - sent)));
            }
            mhcp.SendValidateRequest();
            mhcp.SendFinishRequest();

            Assert.Greater(image.Length, 512);
            CollectionAssert.AreEqual(image, File.ReadAllBytes(imageFile));
        }

        [Test]
        public void EnterInThePinBoxStartsNoUpdateWhileOneRuns()
        {
            using (MainForm form = new MainForm())
            {
                Control pinBox = form.Controls["AmtronPinTextBox"];
                pinBox.Text = InstallationPin;
                form.Controls["StartButton"].Enabled = false;

                // OnKeyDown is protected, so reflection sends Enter directly; the disabled start
                // button stands for an update that is already running.
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(pinBox, new object[] { new KeyEventArgs(Keys.Enter) });

                Assert.AreNotEqual(ProgressBarStyle.Marquee, ((ProgressBar)form.Controls["StatusBar"]).Style);
            }
        }

        [Test]
        public void GetInstalledVersionReadsQsInfo()
        {
            Assert.AreEqual("1.09", new Mhcp(StandInAddress, UserPin).GetInstalledVersion());
        }

        [Test]
        public void IsAmtronReachableOnlyWhereTheStationListens()
        {
            Mhcp mhcp = new Mhcp(StandInAddress, UserPin);
            Assert.IsTrue(mhcp.IsAmtronReachable());

            station.Stop();
            Assert.IsFalse(mhcp.IsAmtronReachable());
        }

        [Test]
        public void IsPinDefinitivelyWrongOnlyForARefusedPin()
        {
            Assert.IsTrue(new Mhcp(StandInAddress, "4321").IsPinDefinitivelyWrong());
            Assert.IsFalse(new Mhcp(StandInAddress, UserPin).IsPinDefinitivelyWrong());
        }

        [Test]
        public void ValidateWithoutBlockThrowsWithTheUrlWithoutPin()
        {
            Mhcp mhcp = new Mhcp(StandInAddress, UserPin);
            // Init resets the block count to zero, so validating with no blocks gets NOK.
            mhcp.SendInitRequest();

            Exception ex = Assert.Throws<Exception>(() => mhcp.SendValidateRequest());
            StringAssert.Contains("SW Status NOK", ex.Message);
            StringAssert.Contains("http://127.0.0.1:25000/MHCP/1.0/ValidateSWUpdate", ex.Message);
            StringAssert.DoesNotContain(UserPin, ex.Message);
        }
    }
}
