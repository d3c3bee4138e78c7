using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace VimNetWork
{
    public partial class DDBVIM_Main_Form : Form
    {
        // Form overrides dispose to clean up the component list.
        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components is object)
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        // Required by the Windows Form Designer
        private IContainer components;

        // NOTE: The following procedure is required by the Windows Form Designer
        // It can be modified using the Windows Form Designer.  
        // Do not modify it using the code editor.
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(DDBVIM_Main_Form));
            richTextBox3 = new System.Windows.Forms.RichTextBox();
            panel1 = new System.Windows.Forms.Panel();
            labelInfo = new System.Windows.Forms.Label();
            trayIcon = new System.Windows.Forms.NotifyIcon(components);
            notifyIcon1 = new NotifyIcon(components);
            panel1.SuspendLayout();
            SuspendLayout();
            // 
            // richTextBox3
            // 
            richTextBox3.BackColor = System.Drawing.Color.WhiteSmoke;
            richTextBox3.BorderStyle = System.Windows.Forms.BorderStyle.None;
            richTextBox3.Dock = System.Windows.Forms.DockStyle.Bottom;
            richTextBox3.Font = new System.Drawing.Font("Courier New", 9.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            richTextBox3.ForeColor = System.Drawing.Color.Black;
            richTextBox3.Location = new System.Drawing.Point(0, 98);
            richTextBox3.Name = "richTextBox3";
            richTextBox3.ReadOnly = true;
            richTextBox3.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            richTextBox3.Size = new System.Drawing.Size(434, 663);
            richTextBox3.TabIndex = 10;
            richTextBox3.Text = "";
            richTextBox3.UseWaitCursor = true;
            // 
            // panel1
            // 
            panel1.BackColor = System.Drawing.Color.Aqua;
            panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            panel1.Controls.Add(labelInfo);
            panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            panel1.Font = new System.Drawing.Font("Tahoma", 12f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            panel1.ForeColor = System.Drawing.Color.White;
            panel1.Location = new System.Drawing.Point(0, 0);
            panel1.MaximumSize = new System.Drawing.Size(434, 100);
            panel1.Name = "panel1";
            panel1.Padding = new System.Windows.Forms.Padding(3);
            panel1.Size = new System.Drawing.Size(434, 98);
            panel1.TabIndex = 24;
            panel1.UseWaitCursor = true;
            // 
            // labelInfo
            // 
            labelInfo.BackColor = System.Drawing.Color.Navy;
            labelInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            labelInfo.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            labelInfo.Font = new System.Drawing.Font("Tahoma", 12f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            labelInfo.ForeColor = System.Drawing.Color.White;
            labelInfo.Location = new System.Drawing.Point(3, 3);
            labelInfo.Name = "labelInfo";
            labelInfo.Size = new System.Drawing.Size(426, 90);
            labelInfo.TabIndex = 20;
            labelInfo.Text = "* **  OBRAREL DATA  ** *\r\nVerifone  VIM integration";
            labelInfo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            labelInfo.UseWaitCursor = true;
            labelInfo.TextChanged += labelInfo_TextChanged;
            labelInfo.Click += labelInfo_Click;
            labelInfo.DoubleClick += labelInfo_DoubleClick;
            // 
            // trayIcon
            // 
            trayIcon.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            trayIcon.BalloonTipText = "OBRAREL2VIM Dankort integration";
            trayIcon.BalloonTipTitle = "OBRAREL DATA ApS";
            trayIcon.Icon = (Icon)resources.GetObject("trayIcon.Icon");
            trayIcon.Text = "OBRAREL2VIM Dankort integration";
            trayIcon.Visible = true;
            trayIcon.DoubleClick += trayIcon_DoubleClick;
            trayIcon.MouseDoubleClick += trayIcon_MouseDoubleClick;
            // 
            // notifyIcon1
            // 
            notifyIcon1.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            notifyIcon1.BalloonTipText = "(c) OBRAREL DATA ApS\r\n\r\nOBRAREL2VIM integration til Verifone P400 Dankort terminaler\r\n\r\n";
            notifyIcon1.BalloonTipTitle = "OBRAREL2VIM";
            notifyIcon1.Text = "notifyIcon1";
            notifyIcon1.Visible = true;
            notifyIcon1.MouseDoubleClick += notifyIcon1_MouseDoubleClick;
            // 
            // DDBVIM_Main_Form
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.Color.White;
            ClientSize = new System.Drawing.Size(434, 761);
            Controls.Add(panel1);
            Controls.Add(richTextBox3);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MaximumSize = new System.Drawing.Size(450, 800);
            MinimizeBox = false;
            MinimumSize = new System.Drawing.Size(450, 150);
            Name = "DDBVIM_Main_Form";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "OBRAREL2VIM INTEGRATION";
            TopMost = true;
            UseWaitCursor = true;
            Activated += DDBVIM_Main_Form_Activated;
            FormClosing += DDBVIM_Main_Form_FormClosing;
            Load += DDBVIM_Main_Form_Load;
            Shown += DDBVIM_Main_Form_Shown;
            ResizeBegin += DDBVIM_Main_Form_ResizeBegin;
            SizeChanged += DDBVIM_Main_Form_SizeChanged;
            VisibleChanged += DDBVIM_Main_Form_VisibleChanged;
            panel1.ResumeLayout(false);
            ResumeLayout(false);
        }
        private RichTextBox richTextBox3;
        private Panel panel1;
        private Label labelInfo;
        private NotifyIcon trayIcon;
        private NotifyIcon notifyIcon1;
    }
}
