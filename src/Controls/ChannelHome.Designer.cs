namespace Calbedor.Cydevio.PumpControl.Controls
{
    using System.ComponentModel;
    using System.Windows.Forms;

    public partial class ChannelHome
    {
        private IContainer components;
        private Label flowRateLabel;
        private Panel pumpPanel;
        private TableLayoutPanel homeLayout;
        private Label flowRateValue;
        private Panel topPanel;
        private Label title;
        private PictureBox directionIcon;
        private ToolTip toolTip;
        private Label flowRateUnit;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChannelHome));
            this.pumpPanel = new System.Windows.Forms.Panel();
            this.totalLayout = new System.Windows.Forms.TableLayoutPanel();
            this.timeUnit = new System.Windows.Forms.Label();
            this.totalsLabel = new System.Windows.Forms.Label();
            this.volumeLabel = new System.Windows.Forms.Label();
            this.runTimeLabel = new System.Windows.Forms.Label();
            this.volumeValue = new System.Windows.Forms.Label();
            this.timeValue = new System.Windows.Forms.Label();
            this.volumeUnit = new System.Windows.Forms.Label();
            this.reset = new System.Windows.Forms.Button();
            this.directionIcon = new System.Windows.Forms.PictureBox();
            this.homeLayout = new System.Windows.Forms.TableLayoutPanel();
            this.flowRateLabel = new System.Windows.Forms.Label();
            this.flowRateValue = new System.Windows.Forms.Label();
            this.flowRateUnit = new System.Windows.Forms.Label();
            this.topPanel = new System.Windows.Forms.Panel();
            this.title = new System.Windows.Forms.Label();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.pumpPanel.SuspendLayout();
            this.totalLayout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.directionIcon)).BeginInit();
            this.homeLayout.SuspendLayout();
            this.topPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // pumpPanel
            // 
            resources.ApplyResources(this.pumpPanel, "pumpPanel");
            this.pumpPanel.Controls.Add(this.totalLayout);
            this.pumpPanel.Controls.Add(this.directionIcon);
            this.pumpPanel.Controls.Add(this.homeLayout);
            this.pumpPanel.Name = "pumpPanel";
            // 
            // totalLayout
            // 
            resources.ApplyResources(this.totalLayout, "totalLayout");
            this.totalLayout.BackColor = System.Drawing.Color.LightSteelBlue;
            this.totalLayout.Controls.Add(this.timeUnit, 2, 2);
            this.totalLayout.Controls.Add(this.totalsLabel, 0, 0);
            this.totalLayout.Controls.Add(this.volumeLabel, 0, 1);
            this.totalLayout.Controls.Add(this.runTimeLabel, 0, 2);
            this.totalLayout.Controls.Add(this.volumeValue, 1, 1);
            this.totalLayout.Controls.Add(this.timeValue, 1, 2);
            this.totalLayout.Controls.Add(this.volumeUnit, 2, 1);
            this.totalLayout.Controls.Add(this.reset, 3, 1);
            this.totalLayout.Name = "totalLayout";
            // 
            // timeUnit
            // 
            resources.ApplyResources(this.timeUnit, "timeUnit");
            this.timeUnit.BackColor = System.Drawing.Color.LightSteelBlue;
            this.timeUnit.Name = "timeUnit";
            // 
            // totalsLabel
            // 
            resources.ApplyResources(this.totalsLabel, "totalsLabel");
            this.totalsLabel.BackColor = System.Drawing.Color.LightSteelBlue;
            this.totalsLabel.Name = "totalsLabel";
            // 
            // volumeLabel
            // 
            resources.ApplyResources(this.volumeLabel, "volumeLabel");
            this.volumeLabel.BackColor = System.Drawing.Color.LightSteelBlue;
            this.volumeLabel.Name = "volumeLabel";
            // 
            // runTimeLabel
            // 
            resources.ApplyResources(this.runTimeLabel, "runTimeLabel");
            this.runTimeLabel.BackColor = System.Drawing.Color.LightSteelBlue;
            this.runTimeLabel.Name = "runTimeLabel";
            // 
            // volumeValue
            // 
            resources.ApplyResources(this.volumeValue, "volumeValue");
            this.volumeValue.BackColor = System.Drawing.Color.LightSteelBlue;
            this.volumeValue.Name = "volumeValue";
            // 
            // timeValue
            // 
            resources.ApplyResources(this.timeValue, "timeValue");
            this.timeValue.BackColor = System.Drawing.Color.LightSteelBlue;
            this.timeValue.Name = "timeValue";
            // 
            // volumeUnit
            // 
            resources.ApplyResources(this.volumeUnit, "volumeUnit");
            this.volumeUnit.BackColor = System.Drawing.Color.LightSteelBlue;
            this.volumeUnit.Name = "volumeUnit";
            // 
            // reset
            // 
            resources.ApplyResources(this.reset, "reset");
            this.reset.Name = "reset";
            this.totalLayout.SetRowSpan(this.reset, 2);
            this.reset.UseVisualStyleBackColor = true;
            this.reset.Click += new System.EventHandler(this.ResetClick);
            // 
            // directionIcon
            // 
            this.directionIcon.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.directionIcon, "directionIcon");
            this.directionIcon.Name = "directionIcon";
            this.directionIcon.TabStop = false;
            // 
            // homeLayout
            // 
            resources.ApplyResources(this.homeLayout, "homeLayout");
            this.homeLayout.Controls.Add(this.flowRateLabel, 0, 0);
            this.homeLayout.Controls.Add(this.flowRateValue, 1, 0);
            this.homeLayout.Controls.Add(this.flowRateUnit, 2, 0);
            this.homeLayout.Name = "homeLayout";
            // 
            // flowRateLabel
            // 
            resources.ApplyResources(this.flowRateLabel, "flowRateLabel");
            this.flowRateLabel.Name = "flowRateLabel";
            // 
            // flowRateValue
            // 
            resources.ApplyResources(this.flowRateValue, "flowRateValue");
            this.flowRateValue.Name = "flowRateValue";
            // 
            // flowRateUnit
            // 
            resources.ApplyResources(this.flowRateUnit, "flowRateUnit");
            this.flowRateUnit.Name = "flowRateUnit";
            // 
            // topPanel
            // 
            this.topPanel.BackColor = System.Drawing.Color.LightSteelBlue;
            this.topPanel.Controls.Add(this.title);
            resources.ApplyResources(this.topPanel, "topPanel");
            this.topPanel.Name = "topPanel";
            // 
            // title
            // 
            this.title.AutoEllipsis = true;
            resources.ApplyResources(this.title, "title");
            this.title.MaximumSize = new System.Drawing.Size(200, 0);
            this.title.Name = "title";
            // 
            // ChannelHome
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pumpPanel);
            this.Controls.Add(this.topPanel);
            this.Name = "ChannelHome";
            this.pumpPanel.ResumeLayout(false);
            this.totalLayout.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.directionIcon)).EndInit();
            this.homeLayout.ResumeLayout(false);
            this.homeLayout.PerformLayout();
            this.topPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        private System.Windows.Forms.TableLayoutPanel totalLayout;
        private System.Windows.Forms.Label timeUnit;
        private System.Windows.Forms.Label totalsLabel;
        private System.Windows.Forms.Label volumeLabel;
        private System.Windows.Forms.Label runTimeLabel;
        private System.Windows.Forms.Label volumeValue;
        private System.Windows.Forms.Label timeValue;
        private System.Windows.Forms.Label volumeUnit;
        private System.Windows.Forms.Button reset;

        #endregion
    }
}
