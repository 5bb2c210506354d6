/*
 * Runs a one-shot LCD firmware update for a display card. At startup the window refuses to run
 * beside another copy of itself or of the LED updater. It then unpacks its embedded files next to
 * the executable, reads the update settings from a SQLite database and checks the card's SSID.
 * Next it detects which firmware kind the LCD controller carries (A1, A2, or otherwise B1) and
 * flashes the matching image over I2C. All work runs on a pool thread and reaches the window
 * through the Dispatcher. Every failure ends the same way: a log line, a message in tb_Content,
 * the Close button shown, and a process exit when _IsSilentInstall is set.
 */
using Gv_lcd_fw_update.Api;
using Gv_lcd_fw_update.CommonUtil;
using Gv_lcd_fw_update.Invoke;
using Gv_lcd_fw_update.Models.GvDisplay;
using Newtonsoft.Json.Linq;
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Gv_lcd_fw_update.Common;

namespace Gv_lcd_fw_update
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set by the constructor before Flashing starts, and read by every exit branch of
        /// Flashing. In silent mode each outcome ends the process instead of waiting for the Close
        /// button.
        /// </summary>
        private static bool _IsSilentInstall = false;

        /// <summary>
        /// Startup order matters: the process checks run first, then resource extraction, then
        /// argument parsing, and only then Flashing, which relies on the extracted files and the
        /// silent flag.
        /// </summary>
        public MainWindow()
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ResizeMode = ResizeMode.NoResize;

            InitializeComponent();

            // GetProcessesByName also counts this process, so more than one match means another
            // copy is running. The message shows, a pool thread exits the process after 3 seconds,
            // and return skips extraction and flashing so nothing is overwritten meanwhile.
            if (Process.GetProcessesByName("Gv_lcd_fw_update").Length > 1)
            {
                tb_FWVersion.Text = "Firmware Version:N/A";
                tb_Content.Text = "Please wait another lcd fw update program finish!";
                Task.Run(() => {
                    Thread.Sleep(3000);
                    Environment.Exit(0);
                });
                return;
            }

            // The LED updater is a different executable, so this process is not among the matches
            // and any single match blocks the update.
            if (Process.GetProcessesByName("Gv_led_fw_update").Length > 0)
            {
                tb_FWVersion.Text = "Firmware Version:N/A";
                tb_Content.Text = "Please wait another led fw update program finish!";
                Task.Run(() => {
                    Thread.Sleep(3000);
                    Environment.Exit(0);
                });
                return;
            }

            // Extraction has to come first because the config database, the firmware images and
            // the native DLLs are all read from the base directory.
            ExtractResource();

            string[] args = Environment.GetCommandLineArgs();
            // Only the first argument is checked, and only an exact "-s" turns on silent mode. Any
            // other argument leaves the window visible and waiting for Close at the end.
            if (args.Length > 1 && args[1] == "-s")
            {
                ShowInTaskbar = false;
                Visibility = Visibility.Hidden;
                _IsSilentInstall = true;
            }
            // Flashing is async void, so the constructor returns at its first await and the window
            // finishes loading while the work runs. Exceptions from the work are caught inside
            // Flashing itself.
            Flashing();

        }

        /// <summary>
        /// Closing is always cancelled and the window is minimized instead. The process therefore
        /// ends only through Environment.Exit, either from the Close button or from a silent run.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            WindowState = WindowState.Minimized;
            e.Cancel = true;
        }

        /// <summary>
        /// The Close button is made visible by Flashing at the end of every outcome, and it ends
        /// the process at once.
        /// </summary>
        private void OnClick_Close(object sender, RoutedEventArgs e)
        {
            Environment.Exit(0);
        }

        /// <summary>
        /// Runs the update as a chain of steps: read config, free and init the display API, match
        /// the SSID, detect the firmware kind, pick and size-check the image, then flash. Each step
        /// returns early on failure, so each later step can assume every earlier one succeeded.
        /// </summary>
        private async void Flashing()
        {
            try
            {
                // All work runs on a pool thread, and every UI update goes through
                // Dispatcher.Invoke. Awaiting it brings an exception of the task to the catch below.
                await Task.Run(() =>
                {
                    if (!SqliteUtil.ConnectToDatabase(AppDomain.CurrentDomain.BaseDirectory + "config", out SQLiteConnection dataConnection))
                    {
                        LogUtil.Error("Gv_lcd_fw_update.MainWindow", "Flashing ConnectToDatabase fail");
                        Dispatcher.Invoke(() =>
                        {
                            tb_Content.Text = "Flash fail,Connect Database fail!";
                            btn_Close.Visibility = Visibility.Visible;
                        });

                        // A silent run exits here. Otherwise the task ends and the window stays up
                        // with the message until Close is pressed. The same pattern repeats at
                        // every failure branch below.
                        if (_IsSilentInstall)
                        {
                            Environment.Exit(0);
                        }
                        return;
                    }

                    // The stored value is one JSON text whose Info property holds a second JSON
                    // document as a string, which is why Info is parsed again below.
                    string dbInfos = SqliteUtil.ReadInfo(dataConnection, "config", "info");
                    // The connection is closed right after the single read, before any parsing, so
                    // a parse error later does not leave it open.
                    SqliteUtil.CloseDatabase(dataConnection);

                    JObject parseInfo = JObject.Parse(dbInfos);

                    // A missing or empty Info is rejected here. If dbInfos itself is not valid
                    // JSON, the Parse call above throws instead and the outer catch shows "Flash
                    // fail!".
                    if (parseInfo.Property("Info") == null || parseInfo.Property("Info").Value.ToString() == "")
                    {
                        LogUtil.Error("Gv_lcd_fw_update.MainWindow", "Flashing JObject.Parse fail");
                        Dispatcher.Invoke(() =>
                        {
                            tb_Content.Text = "Flash fail,JObject Parse fail!";
                            btn_Close.Visibility = Visibility.Visible;
                        });

                        if (_IsSilentInstall)
                        {
                            Environment.Exit(0);
                        }
                        return;
                    }

                    JObject infoObject = JObject.Parse(parseInfo["Info"].ToString());
                    string sCfgFWVersionNumber = infoObject["FW_Ver"].ToString();
                    string sCfgFWFileName = infoObject["FW_File"].ToString();
                    string sCfgModelSSID = infoObject["Model_SSID"].ToString().ToUpper();
                    // Per-kind sizes fall back to FW_FileSize, which falls back to 0, and 0 later
                    // turns the size check off. For example, with only FW_FileSize=65536 present,
                    // the A1, A2 and B1 sizes are all 65536.
                    long nAPFileSizeBase = infoObject["FW_FileSize"] != null ? long.Parse(infoObject["FW_FileSize"].ToString()) : 0;
                    long nAPFileSizeA1 = infoObject["FW_FileSize_A1"] != null ? long.Parse(infoObject["FW_FileSize_A1"].ToString()) : nAPFileSizeBase;
                    long nAPFileSizeA2Cfg = infoObject["FW_FileSize_A2"] != null ? long.Parse(infoObject["FW_FileSize_A2"].ToString()) : nAPFileSizeBase;
                    long nAPFileSizeB1Cfg = infoObject["FW_FileSize_B1"] != null ? long.Parse(infoObject["FW_FileSize_B1"].ToString()) : nAPFileSizeBase;
                    // These keys are required. A missing key makes the indexer return null, the
                    // ToString call throws, and the outer catch reports a generic failure. Values
                    // that are not integers throw from int.Parse the same way.
                    int nIAP_CodeSize = int.Parse(infoObject["IAP_CODE_SIZE"].ToString());
                    int nIAP_Address = int.Parse(infoObject["IAP_ADDRESS"].ToString());
                    int nIAP_AddressBase = int.Parse(infoObject["IAP_ADDRESS_A1"].ToString());
                    int nIAP_AddressA2 = int.Parse(infoObject["IAP_ADDRESS_A2"].ToString());
                    int nIAP_AddressB1 = int.Parse(infoObject["IAP_ADDRESS_B1"].ToString());
                    int nAP_Address = int.Parse(infoObject["AP_ADDRESS"].ToString());
                    // The A1 and A2 AP addresses fall back to AP_ADDRESS, but the B1 address falls
                    // back to the A2 value, which may itself have come from AP_ADDRESS.
                    int nAP_AddressBase = infoObject["AP_ADDRESS_A1"] != null ? int.Parse(infoObject["AP_ADDRESS_A1"].ToString()) : nAP_Address;
                    int nAP_AddressA2 = infoObject["AP_ADDRESS_A2"] != null ? int.Parse(infoObject["AP_ADDRESS_A2"].ToString()) : nAP_Address;
                    int nAP_AddressB1 = infoObject["AP_ADDRESS_B1"] != null ? int.Parse(infoObject["AP_ADDRESS_B1"].ToString()) : nAP_AddressA2;
                    // AP_DataSize is used only by the version detector and is separate from the
                    // per-kind file sizes checked later.
                    int nAPFileSize = int.Parse(infoObject["AP_DataSize"].ToString());
                    int nI2C_Speed = int.Parse(infoObject["I2C_Speed"].ToString());

                    // Free is called before Init, and both must succeed before the card is queried
                    // through GvDisplayDll.
                    if (!GvDisplayApi.Free())
                    {
                        LogUtil.Error("MainWindow", "GvDisplayApi Free fail");
                        Dispatcher.Invoke(() =>
                        {
                            tb_Content.Text = "Flash fail,GvDisplay Free fail!";
                            btn_Close.Visibility = Visibility.Visible;
                        });
                        if (_IsSilentInstall)
                        {
                            Environment.Exit(0);
                        }
                        return;
                    }

                    if (!GvDisplayApi.Init())
                    {
                        LogUtil.Error("MainWindow", "GvDisplayApi Init fail");
                        Dispatcher.Invoke(() =>
                        {
                            tb_Content.Text = "Flash fail,GvDisplay Init fail!";
                            btn_Close.Visibility = Visibility.Visible;
                        });
                        if (_IsSilentInstall)
                        {
                            Environment.Exit(0);
                        }
                        return;
                    }

                    GVDISP_VGA_INFO nGvVgaInfo = new GVDISP_VGA_INFO();
                    // Alloc is called before the struct is passed by ref to the native call.
                    nGvVgaInfo.Alloc();
                    // Any nonzero return from GvGetVgaInfo counts as failure.
                    if (GvDisplayDll.GvGetVgaInfo(ref nGvVgaInfo) != 0)
                    {
                        Dispatcher.Invoke(() =>
                        {
                            tb_Content.Text = "Flash fail,VGA Card Info fail!";
                            LogUtil.Error("MainWindow", "GvDisplayApi GvGetVgaInfo fail");
                            btn_Close.Visibility = Visibility.Visible;
                        });

                        if (_IsSilentInstall)
                        {
                            Environment.Exit(0);
                        }
                        return;
                    }

                    // With no card reported, the SSID check is skipped and the update goes on.
                    // With cards present, only the first card's SSID is compared.
                    if (nGvVgaInfo.nNumCards > 0)
                    {
                        // The SSID becomes four uppercase hex digits, so 0x4F2 turns into "04F2".
                        // This matches the upper-cased Model_SSID from the config.
                        string sCurFWModelSSID = nGvVgaInfo.wSSIDs[0].ToString("x").PadLeft(4, '0').ToUpper();
                        if (!sCfgModelSSID.Equals(sCurFWModelSSID))
                        {
                            LogUtil.Error("Gv_lcd_fw_update.MainWindow", "Flash fail,card SSID not match!");
                            Dispatcher.Invoke(() =>
                            {
                                tb_Content.Text = "Flash fail,card SSID not match!";
                                btn_Close.Visibility = Visibility.Visible;
                            });
                            if (_IsSilentInstall)
                            {
                                Environment.Exit(0);
                            }
                            return;
                        }
                    }

                    // The A1 and A2 AP addresses are cut to a byte for the detector, which returns
                    // the kind and a version string. According to the log text, false means both
                    // the I2C read and the temp file gave no answer.
                    if (!LcdFwVersionDetector.Detect(
                        (byte)nAP_AddressBase, (byte)nAP_AddressA2, nI2C_Speed,
                        nAPFileSize, out LcdFwVersionKind fwVersionKind, out string fwVersion))
                    {
                        LogUtil.Error("Gv_lcd_fw_update.MainWindow",
                            "Cannot determine FW version (I2C and temp file failed). RMA required.");
                        Dispatcher.Invoke(() =>
                        {
                            tb_Content.Text = "Cannot determine FW version. Please send for RMA repair.";
                            btn_Close.Visibility = Visibility.Visible;
                        });
                        if (_IsSilentInstall)
                        {
                            Environment.Exit(0);
                        }
                        return;
                    }
                    // The detected kind and version are saved right after detection, before any
                    // image is chosen or flashed.
                    LcdFwVersionDetector.SaveToTemp(fwVersionKind, fwVersion);

                    string sCfgFWFilePath = AppDomain.CurrentDomain.BaseDirectory;
                    string sCfgFWFilePathNew;
                    // A1 and A2 both flash a file named AP, overwritten with AP1 or AP2 when that
                    // file exists. A failed copy is only logged, and whatever AP already holds is
                    // flashed. Any other kind uses M252_LCD_AP.bin.
                    if (fwVersionKind == LcdFwVersionKind.A1)
                    {
                        string ap1Path = sCfgFWFilePath + "AP1";
                        if (File.Exists(ap1Path))
                        {
                            try { File.Copy(ap1Path, sCfgFWFilePath + "AP", true); }
                            catch (Exception ex) { LogUtil.Error("Gv_lcd_fw_update.MainWindow", "Copy AP1 to AP: " + ex.Message); }
                        }
                        sCfgFWFilePathNew = sCfgFWFilePath + "AP";
                    }
                    else if (fwVersionKind == LcdFwVersionKind.A2)
                    {
                        string ap2Path = sCfgFWFilePath + "AP2";
                        if (File.Exists(ap2Path))
                        {
                            try { File.Copy(ap2Path, sCfgFWFilePath + "AP", true); }
                            catch (Exception ex) { LogUtil.Error("Gv_lcd_fw_update.MainWindow", "Copy AP2 to AP: " + ex.Message); }
                        }
                        sCfgFWFilePathNew = sCfgFWFilePath + "AP";
                    }
                    else
                        sCfgFWFilePathNew = sCfgFWFilePath + "M252_LCD_AP.bin";

                    // The header joins the config version and the detected kind. For example,
                    // FW_Ver "12" and kind A2 give "Firmware Version:F12 (A2)".
                    Dispatcher.Invoke(() =>
                    {
                        tb_FWVersion.Text = "Firmware Version:F" + sCfgFWVersionNumber + " (" + fwVersionKind.ToString() + ")";
                        tb_Content.Text = "Programming 0.0%";
                    });

                    // This check runs after the header is shown, so a missing file leaves the
                    // header in place with the error message below it.
                    FileInfo fileInfo = new FileInfo(sCfgFWFilePathNew);
                    if (!fileInfo.Exists)
                    {
                        LogUtil.Error("Gv_lcd_fw_update.MainWindow", "Flash fail, FW file not found: " + sCfgFWFilePathNew);
                        Dispatcher.Invoke(() =>
                        {
                            tb_Content.Text = "Flash fail, FW file not found!";
                            btn_Close.Visibility = Visibility.Visible;
                        });
                        if (_IsSilentInstall) Environment.Exit(0);
                        return;
                    }

                    long nAPFileSizeNew = fileInfo.Length;
                    // The expected size is chosen by kind, and every kind other than A1 or A2 uses
                    // the B1 size. A value of 0 skips the comparison, so a file of any length
                    // passes.
                    long nAPFileSizeCfg = fwVersionKind == LcdFwVersionKind.A1 ? nAPFileSizeA1
                        : fwVersionKind == LcdFwVersionKind.A2 ? nAPFileSizeA2Cfg
                        : nAPFileSizeB1Cfg;
                    if (nAPFileSizeCfg > 0 && nAPFileSizeNew != nAPFileSizeCfg)
                    {
                        LogUtil.Error("Gv_lcd_fw_update.MainWindow", "Flash fail,firmware size not match!");
                        Dispatcher.Invoke(() =>
                        {
                            tb_Content.Text = "Flash fail,firmware size not match!";
                            btn_Close.Visibility = Visibility.Visible;
                        });
                        if (_IsSilentInstall)
                        {
                            Environment.Exit(0);
                        }
                        return;
                    }

                    bool flashSuccess = false;
                    if (fwVersionKind == LcdFwVersionKind.A1)
                    {
                        // A1 receives the length measured above, and FlashA1ByCode compares it
                        // against the bytes it reads again from the file.
                        flashSuccess = FlashA1ByCode(nAP_AddressBase, nIAP_AddressBase, nIAP_CodeSize,
                            (int)nAPFileSizeNew, nI2C_Speed,
                            sCfgFWFilePathNew, sCfgFWVersionNumber);
                    }
                    else if (fwVersionKind == LcdFwVersionKind.A2)
                    {
                        // IapProgrammer is built with 3000 and the I2C speed. On failure its
                        // LastError text is shown after "Flash fail, ", or "unknown error" when
                        // LastError is null.
                        var a2Programmer = new IapProgrammer(3000, nI2C_Speed);
                        flashSuccess = a2Programmer.Update((byte)nAP_AddressA2,
                            (byte)nIAP_AddressA2,
                            sCfgFWFilePathNew,
                            progress =>
                            {
                                Dispatcher.Invoke(() => { tb_Content.Text = $"Programming {progress * 100f:F1}%"; });
                            });
                        if (!flashSuccess)
                        {
                            string err = a2Programmer.LastError ?? "unknown error";
                            LogUtil.Error("Gv_lcd_fw_update.MainWindow", "Flash fail (A2): " + err);
                            Dispatcher.Invoke(() =>
                            {
                                tb_Content.Text = "Flash fail, " + err;
                                btn_Close.Visibility = Visibility.Visible;
                            });
                            if (_IsSilentInstall)
                            {
                                Environment.Exit(0);
                            }
                            return;
                        }
                    }
                    else
                    {
                        // B1 reports its reason through b1Error, which is empty on success and set
                        // on every failure path.
                        flashSuccess = FlashB1ByNuvoton(nAP_AddressB1, nIAP_AddressB1, nI2C_Speed,
                            sCfgFWFilePathNew,
                            progress =>
                            {
                                Dispatcher.Invoke(() => { tb_Content.Text = $"Programming {progress * 100f:F1}%"; });
                            }, out string b1Error);
                        if (!flashSuccess)
                        {
                            LogUtil.Error("Gv_lcd_fw_update.MainWindow", "Flash fail (B1): " + b1Error);
                            Dispatcher.Invoke(() =>
                            {
                                tb_Content.Text = "Flash fail, " + b1Error;
                                btn_Close.Visibility = Visibility.Visible;
                            });
                            if (_IsSilentInstall)
                            {
                                Environment.Exit(0);
                            }
                            return;
                        }
                    }

                    // Only the A1 path can reach this with false, because the A2 and B1 branches
                    // return on their own failures. FlashA1ByCode logs its own reason, so only a
                    // generic message is shown here.
                    if (!flashSuccess)
                    {
                        Dispatcher.Invoke(() =>
                        {
                            tb_Content.Text = "Flash fail.";
                            btn_Close.Visibility = Visibility.Visible;
                        });

                        if (_IsSilentInstall)
                        {
                            Environment.Exit(0);
                        }
                        return;
                    }

                    Dispatcher.Invoke(() =>
                    {
                        tb_Content.Text = "Update Finish!";
                        btn_Close.Visibility = Visibility.Visible;
                    });
                    if (_IsSilentInstall)
                    {
                        Environment.Exit(0);
                    }
                    return;
                });
            }
            catch (Exception ex)
            {
                // Catches whatever the task throws and is not handled inside it: invalid JSON, a
                // missing config key, a number that does not parse, or an exception from the
                // native or I2C calls.
                LogUtil.Error("Gv_lcd_fw_update.MainWindow", $"Flashing fail:{ex.Message}");
                Dispatcher.Invoke(() =>
                {
                    tb_Content.Text = "Flash fail!";
                    btn_Close.Visibility = Visibility.Visible;
                });
                if (_IsSilentInstall)
                {
                    Environment.Exit(0);
                }
            }
        }

        /// <summary>
        /// B1 (M252) flash procedure. Uses 64-byte packets with cmd=0xF1 and 56-byte data blocks
        /// (byte[2..5] declare the total firmware length; byte[6..7] declare the block index).
        /// A delay between blocks provides flow control.
        /// </summary>
        private bool FlashB1ByNuvoton(int nAP_Address, int nIAP_Address, int nI2C_Speed,
            string apFilePath, Action<float> progressReporter, out string errorMessage)
        {
            // Starts empty so a successful run returns an empty reason. Each failure sets a short
            // text that Flashing shows after "Flash fail, ".
            errorMessage = "";
            try
            {
                if (!File.Exists(apFilePath))
                {
                    errorMessage = "B1 FW file not found: " + apFilePath;
                    return false;
                }

                byte apAddr = (byte)nAP_Address;
                // Reports 0 before any I2C traffic, so the window shows 0.0% during the long waits
                // that follow.
                progressReporter?.Invoke(0f);

                // Step 1: Request MCU jump to IAP over I2C.
                byte[] buf = new byte[256];
                // The jump request is a 256-byte zero-filled buffer with only its first two bytes
                // set. A failed send is only logged, and the procedure goes on.
                buf[0] = 0xFF;
                buf[1] = 0x01;
                if (!I2CApi.SendData(0, buf, 256, apAddr, nI2C_Speed))
                {
                    LogUtil.Error("Gv_lcd_fw_update.MainWindow", "FlashB1ByNuvoton: GoTo IAP SendData fail");
                    // Device may already be in IAP mode; continue.
                }

                // Waits 10 seconds after the jump request before sending the erase command.
                Thread.Sleep(10_000);

                // Step 2: Erase APROM.
                buf = new byte[64];
                // The erase packet is 64 bytes padded with 0xFF, with command 0xF0 in the first
                // byte. Another 10-second wait follows it before any data is sent.
                for (int i = 0; i < buf.Length; i++) buf[i] = 0xFF;
                buf[0] = 0xF0;
                buf[1] = 0x01;
                if (!I2CApi.SendData(0, buf, buf.Length, apAddr, nI2C_Speed))
                {
                    errorMessage = "erase APROM fail!";
                    return false;
                }
                Thread.Sleep(10_000);

                // Step 3: Stream firmware in 56-byte blocks with retries.
                const int BLOCK_DATA = 56;
                byte[] fw = File.ReadAllBytes(apFilePath);
                // The block count rounds up. For example, a 1000-byte file gives ceil(1000/56) =
                // 18 blocks, and the last block carries 1000 − 17·56 = 48 bytes.
                int numBlocks = (int)Math.Ceiling(fw.Length / (double)BLOCK_DATA);
                int blocksSent = 0;

                for (int blockIndex = 0; blockIndex < numBlocks; blockIndex++)
                {
                    buf = new byte[64];
                    // Each packet is refilled with 0xFF, so the unused tail of a short last block
                    // stays 0xFF. In the 1000-byte example, bytes 56..63 of block 17 remain 0xFF.
                    for (int i = 0; i < buf.Length; i++) buf[i] = 0xFF;

                    buf[0] = 0xF1;
                    buf[1] = 0x01;
                    // Total firmware length at byte[2..5], block index at byte[6..7].
                    buf[2] = (byte)((fw.Length >> 24) & 0xFF);
                    buf[3] = (byte)((fw.Length >> 16) & 0xFF);
                    buf[4] = (byte)((fw.Length >>  8) & 0xFF);
                    buf[5] = (byte)( fw.Length        & 0xFF);
                    // Two bytes hold block indexes 0 through 65535.
                    buf[6] = (byte)((blockIndex >> 8) & 0xFF);
                    buf[7] = (byte)( blockIndex       & 0xFF);

                    int offset = blockIndex * BLOCK_DATA;
                    int remaining = Math.Min(BLOCK_DATA, fw.Length - offset);
                    // 8 header bytes plus at most 56 data bytes fill the 64-byte packet exactly.
                    Array.Copy(fw, offset, buf, 8, remaining);

                    bool sent = false;
                    // Each block is sent up to 3 times with 50 ms between attempts. A block that
                    // fails all three ends the procedure with its index in the message.
                    for (int attempt = 0; attempt < 3; attempt++)
                    {
                        if (I2CApi.SendData(0, buf, buf.Length, apAddr, nI2C_Speed))
                        {
                            sent = true;
                            break;
                        }
                        Thread.Sleep(50);
                    }
                    if (!sent)
                    {
                        errorMessage = $"send block {blockIndex} fail!";
                        return false;
                    }

                    blocksSent++;
                    // Progress is the share of blocks sent; in the 18-block example, block 9
                    // reports 0.5. Flashing formats this as a percentage.
                    float progress = (float)blocksSent / numBlocks;
                    progressReporter?.Invoke(progress);

                    // Pauses 100 ms after every block. With 18 blocks, that adds about 1.8 seconds
                    // to the transfer.
                    Thread.Sleep(100);
                }

                // Step 4: Request MCU run APROM.
                Thread.Sleep(500);
                // The run command uses a zero-filled 64-byte buffer, unlike the 0xFF-padded erase
                // and data packets.
                buf = new byte[64];
                buf[0] = 0xF2;
                buf[1] = 0x01;
                if (!I2CApi.SendData(0, buf, buf.Length, apAddr, nI2C_Speed))
                {
                    errorMessage = "run APROM fail!";
                    return false;
                }

                // The final value of 1 is reported only after the run command is accepted.
                progressReporter?.Invoke(1f);
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, such as a failed file read or an error from I2CApi, becomes the
                // reason text and is also logged.
                errorMessage = ex.Message;
                LogUtil.Error("Gv_lcd_fw_update.MainWindow", "FlashB1ByNuvoton: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// A1 flash in managed code through IapHostA1: switch to IAP, erase APROM,
        /// submit the CRC, write APROM and jump back to AP.
        /// </summary>
        private bool FlashA1ByCode(int nAP_Address, int nIAP_Address, int nIAP_CodeSize,
            int nAPFileSize, int nI2C_Speed, string sCfgFWFilePath, string sCfgFWVersion)
        {
            try
            {
                if (!File.Exists(sCfgFWFilePath))
                {
                    LogUtil.Error("Gv_lcd_fw_update.MainWindow", "FlashA1ByCode: AP file not found " + sCfgFWFilePath);
                    return false;
                }
                // The file is read again and must match nAPFileSize exactly. Flashing passes the
                // length it measured from this same path, so the two agree unless the file changes
                // in between.
                byte[] fwBytes = File.ReadAllBytes(sCfgFWFilePath);
                if (fwBytes.Length != nAPFileSize)
                {
                    LogUtil.Error("Gv_lcd_fw_update.MainWindow", "FlashA1ByCode: AP file size mismatch");
                    return false;
                }

                // The host is built with the I2C speed and 3000, then given the IAP code size and
                // the whole firmware image before any command is sent.
                var flasher = new IapHostA1(nI2C_Speed, 3000);
                flasher.SetIAPCodeSize(nIAP_CodeSize);
                flasher.SetAPFlashTable(fwBytes);

                // Request the device to switch from AP to IAP mode.
                if (!flasher.StartIAP(nAP_Address))
                {
                    LogUtil.Error("Gv_lcd_fw_update.MainWindow", "FlashA1ByCode: StartIAP fail (device may already in IAP)");
                    // Device may already be in IAP mode; continue.
                }
                // After this 500 ms pause come erase, CRC submission, write and jump, with 200 ms
                // between each step. From here on, any step that returns false makes the method
                // return false; only StartIAP is allowed to fail.
                Thread.Sleep(500);

                // 1) Erase APROM
                if (!flasher.Erase_12ByteMode(nIAP_Address)) return false;
                Thread.Sleep(200);

                // 2) Submit CRC of APROM
                if (!flasher.SubmitCRCAP(nIAP_Address)) return false;
                Thread.Sleep(200);

                // 3) Write APROM
                if (!flasher.FlashAP_12ByteMode(nIAP_Address, progress =>
                {
                    // Progress from the host is shown the same way as in the A2 and B1 paths.
                    Dispatcher.Invoke(() => { tb_Content.Text = $"Programming {progress * 100f:F1}%"; });
                })) return false;
                Thread.Sleep(200);

                // 4) Jump into AP
                if (!flasher.StartAP(nIAP_Address)) return false;

                return true;
            }
            catch (Exception ex)
            {
                LogUtil.Error("Gv_lcd_fw_update.MainWindow", "FlashA1ByCode: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// A1 flash path through the I2C library DLL, showing an animated progress text.
        /// </summary>
        private bool FlashA1ByDll(int nAP_Address, int nIAP_Address, int nIAP_CodeSize,
            int nAPFileSize, int nI2C_Speed, string sCfgFWFilePath, string sCfgFWVersion)
        {
            // Runs the A1 sequence through I2CApi in this order: initial, switch to IAP, erase,
            // set flash table, write, submit CRC, return to AP. Here the CRC is submitted after
            // the write, whereas FlashA1ByCode submits it before.
            CancellationTokenSource cts = null;
            Task task = null;
            try
            {
                cts = new CancellationTokenSource();
                // The animation cycles through three frames every 500 ms until cts is cancelled.
                // idx % 3 picks the frame, so the dots run 1, 2, 3, 1, and so on.
                task = Task.Run(async () =>
                {
                    string[] frames = { "Programming.", "Programming..", "Programming..." };
                    int idx = 0;
                    while (!cts.IsCancellationRequested)
                    {
                        string text = frames[idx % frames.Length];
                        Dispatcher.Invoke(() => { tb_Content.Text = text; });
                        idx++;
                        await Task.Delay(500);
                    }
                });

                // Failures of the initial call and of the switch to IAP are only logged. From the
                // erase on, each failed call returns false.
                if (!I2CApi.I2CInitial(nIAP_CodeSize))
                {
                    LogUtil.Error("Gv_lcd_fw_update.MainWindow", "FlashA1ByDll I2CInitial fail");
                }
                Thread.Sleep(200);

                if (!I2CApi.I2CAPChangeToIAP(nAP_Address))
                {
                    LogUtil.Error("Gv_lcd_fw_update.MainWindow", "FlashA1ByDll I2CAPChangeToIAP fail");
                }
                Thread.Sleep(500);

                if (!I2CApi.I2CIAPChangeToErase12ByteMode(nIAP_Address)) return false;
                Thread.Sleep(200);

                if (!I2CApi.I2CIAPSetAPFlashTable(nAPFileSize)) return false;
                Thread.Sleep(200);

                if (!I2CApi.I2CIAPFlashAP12ByteMode(nIAP_Address)) return false;
                Thread.Sleep(200);

                if (!I2CApi.I2CIAPSubmitCRCAP(nIAP_Address)) return false;
                Thread.Sleep(200);

                if (!I2CApi.I2CIAPChangeToAP(nIAP_Address)) return false;

                return true;
            }
            catch (Exception ex)
            {
                LogUtil.Error("Gv_lcd_fw_update.MainWindow", "FlashA1ByDll: " + ex.Message);
                return false;
            }
            finally
            {
                // The finally block stops the animation on success, failure or exception, then
                // waits up to 200 ms for the task to end. Any exception from that wait is
                // swallowed.
                if (cts != null)
                {
                    cts.Cancel();
                    cts.Dispose();
                }
                if (task != null)
                {
                    try { task.Wait(200); } catch { }
                }
            }
        }

        /// <summary>
        /// Copies each named pack resource into the base directory, replacing any existing file of
        /// the same name.
        /// </summary>
        private void ExtractResource()
        {
            try
            {
                string[] lcdResource = new string[] { "AP1", "AP2", "M252_LCD_AP.bin", "config.db", "GvDisplayA.dll", "Newtonsoft.Json.dll", "SQLite.Interop.dll", "System.Data.SQLite.dll" };

                for (int i = 0; i < lcdResource.Length; i++)
                {
                    var stream = Application.GetResourceStream(new Uri($"pack://application:,,,/Gv_lcd_fw_update;component/resource/{lcdResource[i]}"));
                    // A null stream skips that name without notice. An exception stops the loop at
                    // that file and is only logged, so later names in the list are not written.
                    if (stream != null)
                    {
                        using (Stream fromStream = stream.Stream)
                        using (FileStream toStream = File.Create(AppDomain.CurrentDomain.BaseDirectory + lcdResource[i]))
                        {
                            fromStream.CopyTo(toStream);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Error("Gv_lcd_fw_update.MainWindow", $"ExtractResource fail:{ex.Message}");
            }
        }
    }
}
