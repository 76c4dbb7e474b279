/*
 * Shows a borderless splash form that fades in, starts the background startup work once it is
 * fully visible, shows the status text the worker sets, and then fades out and closes once the
 * startup results arrive. A 40 ms WinForms timer drives all of this on the UI thread. Each tick
 * copies the last status string, steps Opacity by the current delta, and checks whether the worker
 * has handed over a StartupInfo through setInfo. Fading out starts when the delta turns negative,
 * and at zero opacity the info is put in Tag before the form closes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace DataManager
{
    public class SplashScreen : Form
    {
        /// <summary>
        ///  The status displayed on the splash screen.
        /// </summary>
        private String m_sStatus;

        /// <summary>
        ///  The opacity change applied on each timer tick.
        /// </summary>
        double m_dblOpacityDelta;
        readonly double m_dblOpacityIncrement = 0.1;
        readonly double m_dblOpacityDecrement = -0.1;
        private const int TIMER_INTERVAL = 40;
        StartupInfo info;
        /// <summary>
        /// Cleared on the first fully opaque tick, so the startup work is launched only once.
        /// </summary>
        bool startup = true;
        readonly Object mutex = new Object();
        /// <summary>
        /// Milliseconds the splash stays fully visible after setInfo. A click sets it to -1, so any
        /// elapsed time exceeds it and the fade-out begins on the next tick.
        /// </summary>
        int timeout = 1000;
        DateTime finished;

        public SplashScreen()
        {
            InitializeComponent();

            ClientSize = this.BackgroundImage.Size;
            m_dblOpacityDelta = m_dblOpacityIncrement;
            Opacity = 0;
            timer1.Interval = TIMER_INTERVAL;
            timer1.Start();
        }

        public void setInfo(StartupInfo info)
        {
            // Set ahead of info, because a tick that sees info measures elapsed time from this
            // field.
            finished = DateTime.Now;
            this.info = info;
        }

        public void SetStatus(string newStatus)
        {
            m_sStatus = newStatus;
        }

        private void CloseForm()
        {
            m_dblOpacityDelta = m_dblOpacityDecrement;
        }        

        private void timer1_Tick(object sender, EventArgs e)
        {
            labelStatus.Text = m_sStatus;
            
            if (m_dblOpacityDelta > 0)
            {
                // Each tick adds 0.1, so the fade-in takes about ten ticks, roughly 400 ms.
                if (Opacity < 1)
                {
                    Opacity = Opacity + m_dblOpacityDelta;
                }
                else
                {
                    lock (mutex)
                    {
                        if (startup)
                        {
                            startup = false;
                            StartupUtils.startup(this);
                        }

                    }
                    if (info != null)
                    {
                        if (labelStatus.Text.Length > 0)
                        {
                            labelStatus.Text = String.Empty;
                            this.m_sStatus = String.Empty;
                        }
                        TimeSpan elapsed = DateTime.Now - finished;
                        // Duration makes the span non-negative, so a clock set backwards still
                        // counts as elapsed time.
                        elapsed = elapsed.Duration();


                        if (elapsed.TotalMilliseconds > timeout)
                        {
                            CloseForm();
                        }
                    }
                }
            }
            else
            {
                if (Opacity > 0)
                {
                    Opacity = Opacity + m_dblOpacityDelta;
                }
                else
                {
                    // Tag carries the StartupInfo out of the form once it has closed.
                    this.Tag = info;
                    this.Close();
                }
            }
        }

        private void SplashScreen_Click(object sender, EventArgs e)
        {
            this.timeout = -1;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SplashScreen));
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.labelStatus = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // labelStatus
            // 
            this.labelStatus.AutoSize = true;
            this.labelStatus.BackColor = System.Drawing.Color.Transparent;
            this.labelStatus.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelStatus.Location = new System.Drawing.Point(507, 318);
            this.labelStatus.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(52, 21);
            this.labelStatus.TabIndex = 0;
            this.labelStatus.Text = "label1";
            // 
            // SplashScreen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::DataManager.Properties.Resources.Splash_Screen_cropped;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.ClientSize = new System.Drawing.Size(981, 382);
            this.Controls.Add(this.labelStatus);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "SplashScreen";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Mobile Matrixx";
            this.Click += new System.EventHandler(this.SplashScreen_Click);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Label labelStatus;

        private System.ComponentModel.IContainer components;

    }
}
