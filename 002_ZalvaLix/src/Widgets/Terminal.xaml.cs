/*
 * Shows a rolling text log of incoming device data and watches it for an IP address report. Each
 * byte batch from NewDatasEvent is appended unless recording is paused, and the log is trimmed to
 * its last 200 lines. When a complete ipparameters block carrying an inet addr tag is seen, the
 * address is pulled out and shown in an alert that can open it in an external browser. Afterwards
 * the label is updated and scrolled to the bottom on the main thread.
 */
using ZalvaLix.Widgets;
using static IxsatraSDK.MotorInterface;
using System;
using System.Linq;
using System.Text;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalvaLix.Widgets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Terminal : ContentView
    {
        public static Action<byte[]> Refresher;
        DateTime lastscroll = DateTime.MinValue;
        bool requested = true;
        public string fd = "";
        public string terminal
        {
            get
            {
                return fd;
            }
        }

        public Terminal()
        {
            {
                InitializeComponent();
                BindingContext = this;
                // Holds the distance from the end of the log back to the last ipparameters start
                // tag. Appending data makes this distance grow, so a block that was already
                // reported is not reported again. For example, a block 80 characters from the end
                // becomes 130 after 50 more characters arrive, which is not less than 80. A newly
                // arrived block sits closer to the end and passes the check. Trimming old lines
                // leaves the distance unchanged.
                int lastIpPosition = int.MaxValue;
                Singleton.NewDatasEvent += (byte[] Variable) =>
                {
                    if (!Singleton.RecorderStateObject.Paused)
                    {
                        // ISO-8859-1 maps every byte to exactly one character, so any byte
                        // sequence decodes without loss.
                        fd = fd + System.Text.Encoding.GetEncoding("ISO-8859-1").GetString(Variable);
                        fd = (string.Join('\n', fd.Split('\n').TakeLast(200)));
                        // All three must hold: a start tag exists, a closing tag comes after the
                        // last start tag, and an inet addr tag also comes after it.
                        if (fd.Contains("<ipparameters>") && fd.LastIndexOf("<ipparameters>") < fd.LastIndexOf("</ipparameters>") && fd.LastIndexOf("<inet addr=") > fd.LastIndexOf("<ipparameters>"))
                        {
                            if (fd.Length - fd.LastIndexOf("<ipparameters>") < lastIpPosition)
                            {
                                // The offset of 12 skips the 11 characters of the inet addr tag
                                // plus the opening quote. The 15 characters taken match the
                                // longest dotted IPv4 form.
                                string ip = fd.Substring(fd.LastIndexOf("<inet addr=") + 12, 15);
                                if (ip.Contains('"'))
                                {
                                    ip = ip.Substring(0, ip.IndexOf('"'));
                                }
                                // An empty address produces an informational alert with no browser
                                // option.
                                if (string.IsNullOrWhiteSpace(ip))
                                {
                                    Device.BeginInvokeOnMainThread(new Action(() =>
                                    {
                                        Application.Current.MainPage.DisplayAlert(Translator.Translate("IP Address"),
                                        Translator.Translate("Unknown"), Translator.Translate("Close"));
                                    }));
                                }
                                else
                                {
                                    Device.BeginInvokeOnMainThread(new Action(() =>
                                    {
                                        Application.Current.MainPage.DisplayAlert(Translator.Translate("IP Address"),
                                        ip, Translator.Translate("Go"), Translator.Translate("Close")).ContinueWith((t) =>
                                        {
                                            // The result is true only when the "Go" button was
                                            // chosen.
                                            if (t.Result)
                                            {
                                                Browser.OpenAsync("http://" + ip, BrowserLaunchMode.External);
                                            }
                                        });
                                    }));
                                }
                            }
                            // Records the current distance for comparison with the next batch.
                            lastIpPosition = fd.Length - fd.LastIndexOf("<ipparameters>");
                        }
                        else
                        {
                            // Resetting means the next complete block is reported no matter where
                            // it sits.
                            lastIpPosition = int.MaxValue;
                        }

                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            label_view.Text = fd;
                            // Scrolls to the bottom only when the text is taller than the visible
                            // area.
                            if (label_view.Height > scrollview_view.Height)
                            {
                                requested = true;
                                scrollview_view.ScrollToAsync(0, label_view.Height, false);
                            }
                        });
                    }
                };
            }
            Singleton.RefreshEvent += Singleton_RefreshEvent;
        }

        private void Singleton_RefreshEvent(string Variable)
        {
        }
    }
}
