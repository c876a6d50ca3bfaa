using System;
using System.Windows.Forms;

namespace ZeroConfBrowser
{
    public partial class Form1 : Form
    {
        // the one open window, which ZeroConf reports to through Log and AddResult
        private static Form1 instance;

        public Form1()
        {
            InitializeComponent();
            instance = this;
        }

        public static void Log(string s)
        {
            instance.logTextBox.AppendText(s + Environment.NewLine);
        }

        public static void AddResult(string timeout, string ip, string mac)
        {
            instance.resultsListView.Items.Add(new ListViewItem(new string[] { timeout, ip, mac }));
        }

        private void discoverButton_Click(object sender, EventArgs e)
        {
            ZeroConf.Discover();
        }
    }
}
