/* MainForm.cs
 * 
 * The AMTRON Updater main UI form.
 */

using System;
using System.Net;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Collections.Generic;

namespace AmtronUpdater
{
    public partial class MainForm : Form
    {
        #region ====================== Public ======================
        /// <summary>
        /// Ctor
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
        }
        #endregion

        #region ====================== Private ======================

        #region --------------------------- Constants ---------------------------

        #endregion



        #region --------------------------- Members ---------------------------
        /// <summary>
        /// The current IP address of the AMTRON
        /// </summary>
        private String ipAddress = "";

        /// <summary>
        /// The current PIN of the AMTRON
        /// </summary>
        private String pin = "";
        #endregion


        #region --------------------------- UI Element Event Handler ---------------------------



        /// <summary>
        /// AMTRON PIN TextBox key down event handler
        /// </summary>
        private void AmtronPinTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the PIN box starts the update only while the button is enabled, so it
            // cannot launch a second worker while an update is running.
            if (e.KeyCode == Keys.Enter && StartButton.Enabled)
            {
                StartButton_Click(sender, e);
            }
        }

        /// <summary>
        /// "Start Update" Button Click event handler.
        /// </summary>
        private void StartButton_Click(object sender, EventArgs e)
        {
            // The device address comes from the application setting, not from the hidden address
            // text box; it is parsed outside the try, so a malformed setting is not reported as a
            // PIN error.
            IPAddress usedIp = IPAddress.Parse(Properties.Settings.Default.AmtronIpAddress);
            UInt64 usedPin = 0;

            try
            {
                // PINs shorter than four characters are refused; longer text must parse as an
                // unsigned 64-bit number, so letters or a value above UInt64.MaxValue also land in
                // the catch below.
                if (AmtronPinTextBox.Text.Length > 3)
                {
                    usedPin = UInt64.Parse(AmtronPinTextBox.Text);
                }
                else
                {
                    throw new Exception("Invalid PIN entered.");
                }

            }
            catch (Exception)
            {
                MessageBox.Show(this, "The entered PIN is invalid."
                                        + Environment.NewLine +
                                        "Please enter a valid PIN and try again.",
                                        "Information",
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Information);
                return;
            }

            byte[] addressBytes = usedIp.GetAddressBytes();

            ipAddress = string.Format("{0}.{1}.{2}.{3}", addressBytes[0], addressBytes[1], addressBytes[2], addressBytes[3]);
            // The PIN is sent as its numeric value, so leading zeros are dropped: "0042" passes
            // the length check but becomes "42".
            pin = usedPin.ToString();

            // Stays disabled until RunUpdate's final Invoke re-enables it, whether the update
            // succeeds or fails; the marquee shows activity without a known percentage.
            StartButton.Enabled = false;
            StatusBar.Style = ProgressBarStyle.Marquee;

            Thread workerThread = new Thread(new ThreadStart(this.RunUpdate));
            // A background thread keeps the UI responsive during the transfer and does not keep
            // the process alive if the form is closed.
            workerThread.IsBackground = true;
            workerThread.Start();
        }

        /// <summary>
        /// "Help" Button Click event handler.
        /// </summary>
        private void HelpButton_Click(object sender, EventArgs e)
        {
            MessageBox.Show(this, "The AMTRON IP address is the address that is used in a browser to connect to the Service Interface of the device."
                            + Environment.NewLine +
                            "When the AMTRON is in WLAN Access Point Mode, the IP address is always 172.31.0.1."
                            + Environment.NewLine + Environment.NewLine +
                            "The User or Installation PIN is one of the PINs used with the App or when logging into the Service Interface. "
                            + "Each AMTRON is delivered with individual PINs on the commissioning datasheet.",
                            "Help",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Information);
        }
        #endregion

        #region --------------------------- Methods ---------------------------



        /// <summary>
        /// Extracts the AMTRON update file embedded in the resources.
        /// </summary>
        /// <returns>The update file as a byte array</returns>
        private byte[] ExtractUpdateFromResources()
        {
            byte[] updateFile = null;

            Assembly assembly = Assembly.GetExecutingAssembly();

            // This needs to be adjusted when the resources change.
            string resourceName = "AmtronUpdater.AMTRON_HCC3_1.10.bin";


            // The name must match the embedded resource; if it does not, null is returned, the
            // Length access throws, and RunUpdate's outer catch shows the error.
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                updateFile = new byte[stream.Length];
                stream.Read(updateFile, 0, updateFile.Length);
            }


            return updateFile;
        }

        /// <summary>
        /// Run/Execute the update.
        /// </summary>
        private void RunUpdate()
        {

            try
            {
                Mhcp mhcp = new Mhcp(ipAddress, pin);

                Console.Write("Connecting to Charging Station ...");

                // Try connecting
                for (int i = 0; i < 5; i++) // retry 5 times
                {
                    // Up to five probes of the index page, each bounded by Mhcp's eight-second GET
                    // timeout, with no pause between them; the first success ends the loop.
                    if (mhcp.IsAmtronReachable()) break;
                } // for

                
                // Probes once more, so five failed tries, or a failure on this extra probe, abort
                // with a network message.
                if (!mhcp.IsAmtronReachable())
                {
                    throw new Exception("AMTRON is unreachable, please check the network connection.");
                }


                // A Forbidden answer to QSInfo counts as a wrong PIN; other request failures throw
                // from Mhcp and reach the outer catch.
                if (mhcp.IsPinDefinitivelyWrong())
                {
                    throw new Exception("The entered PIN is wrong."
                                        + Environment.NewLine +
                                        "Please correct the PIN and retry.");
                }

                // Must precede the blocks; the request gets a one-minute timeout and throws unless
                // the device reports SWStatus OK.
                mhcp.SendInitRequest();

                int fileProcessed = 0;
                int blockSize = 512;
                List<byte> updateFileBytes = ExtractUpdateFromResources().ToList();

                while (fileProcessed < updateFileBytes.Count)
                {
                    int leftFileSize = updateFileBytes.Count - fileProcessed;
                    // Cuts the file into 512-byte blocks with a shorter tail: a 1300-byte file is
                    // sent as 512, 512 and 276 bytes, each Base64-encoded into a JSON body.
                    int bytesToCopy = leftFileSize > blockSize ? blockSize : leftFileSize;

                    var fileBlock = updateFileBytes.GetRange(fileProcessed, bytesToCopy);            

                    int maxRetries = 4;
                    int retryCnt = 0;

                    // The <= test allows five attempts per block; only timeouts of the five-second
                    // POST are retried, after a 30 ms pause, while any other failure aborts the
                    // whole update.
                    while (retryCnt <= maxRetries)
                    {
                        try
                        {
                            mhcp.SendSwBlock(Convert.ToBase64String(fileBlock.ToArray()));
                            System.Threading.Thread.Sleep(5);
                            break;
                        }
                        catch (TimeoutException)
                        {
                            retryCnt += 1;
                            System.Threading.Thread.Sleep(30);
                        }
                    } // while

                    // After five timeouts retryCnt is 5, which exceeds maxRetries of 4.
                    if (retryCnt > maxRetries)
                    {
                        throw new Exception("Max retry count exceeded.");
                    }

                    // Adding the full block size even after the short tail overshoots the count,
                    // e.g. 1024 + 512 = 1536 > 1300, which ends the loop.
                    fileProcessed += blockSize;
                } // while



                try
                {
                    // Validation must follow the last block, and the reboot request must follow a
                    // successful validation; a failure in either is wrapped so its cause appears
                    // as a second line.
                    mhcp.SendValidateRequest();
                    mhcp.SendFinishRequest();
                }
                catch (Exception ex2)
                {
                    throw new Exception("Firmware could not be validated or reboot failed. Please try again.", ex2);
                }

                // Controls belong to the UI thread, so the worker marshals back with Invoke, which
                // waits until the message box is closed.
                Invoke((MethodInvoker)delegate
                {
                StatusBar.Style = ProgressBarStyle.Continuous;
                StartButton.Enabled = true;

                MessageBox.Show(this,
                                "The Update has been installed, the AMTRON is rebooting."
                                + Environment.NewLine +
                                "Please wait until the AMTRON has been rebooted "
                                + "and then check in the Service Interface, if the correct Firmware Version is installed.",
                                "Success",
                                MessageBoxButtons.OK);
                });
            }
            catch (Exception ex)
            {
                // Every failure, including an unreachable device, a wrong PIN, or resource and
                // transfer errors, resets the bar and re-enables the button so the user can retry.
                Invoke((MethodInvoker)delegate
                {
                StatusBar.Style = ProgressBarStyle.Continuous;
                StartButton.Enabled = true;

                // The inner exception's message is appended when present, as for the wrapped
                // validate or finish failure and for Mhcp's wrapped request errors.
                if (ex.InnerException == null)
                {
                    MessageBox.Show(this,
                                    "An error occurred, AMTRON could not be updated."
                                    + Environment.NewLine +
                                    ex.Message,
                                    "Error",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                }
                else
                {
                    MessageBox.Show(this,
                                    "An error occurred, AMTRON could not be updated."
                                    + Environment.NewLine +
                                    ex.Message + Environment.NewLine +
                                    ex.InnerException.Message,
                                    "Error",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                }
                });
            }

        }

        #endregion

        #endregion
    }
}
