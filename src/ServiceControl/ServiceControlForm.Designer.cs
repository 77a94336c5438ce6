namespace Bramezo.Trip.TripSystem.ServiceControl
{
	partial class ServiceControlForm
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose( bool disposing )
		{
			if( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( ServiceControlForm ) );
			this.lblTripd = new System.Windows.Forms.Label();
			this.lblTripnetd = new System.Windows.Forms.Label();
			this.btnTripdStartStop = new System.Windows.Forms.Button();
			this.btnTripnetdStartStop = new System.Windows.Forms.Button();
			this.btnTripdInstall = new System.Windows.Forms.Button();
			this.btnTripnetdInstall = new System.Windows.Forms.Button();
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.lblStatusMessage = new System.Windows.Forms.ToolStripStatusLabel();
			this.statusStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblTripd
			// 
			this.lblTripd.AutoSize = true;
			this.lblTripd.Location = new System.Drawing.Point( 12, 19 );
			this.lblTripd.Name = "lblTripd";
			this.lblTripd.Size = new System.Drawing.Size( 106, 13 );
			this.lblTripd.TabIndex = 0;
			this.lblTripd.Text = "Trip Daemon ( tripd ):";
			// 
			// lblTripnetd
			// 
			this.lblTripnetd.AutoSize = true;
			this.lblTripnetd.Location = new System.Drawing.Point( 12, 51 );
			this.lblTripnetd.Name = "lblTripnetd";
			this.lblTripnetd.Size = new System.Drawing.Size( 136, 13 );
			this.lblTripnetd.TabIndex = 1;
			this.lblTripnetd.Text = "Tripnet Daemon ( tripnetd ):";
			// 
			// btnTripdStartStop
			// 
			this.btnTripdStartStop.Location = new System.Drawing.Point( 234, 14 );
			this.btnTripdStartStop.Name = "btnTripdStartStop";
			this.btnTripdStartStop.Size = new System.Drawing.Size( 75, 23 );
			this.btnTripdStartStop.TabIndex = 2;
			this.btnTripdStartStop.Text = "Start";
			this.btnTripdStartStop.UseVisualStyleBackColor = true;
			this.btnTripdStartStop.Click += new System.EventHandler( this.btnTripd_Click );
			// 
			// btnTripnetdStartStop
			// 
			this.btnTripnetdStartStop.Location = new System.Drawing.Point( 234, 46 );
			this.btnTripnetdStartStop.Name = "btnTripnetdStartStop";
			this.btnTripnetdStartStop.Size = new System.Drawing.Size( 75, 23 );
			this.btnTripnetdStartStop.TabIndex = 3;
			this.btnTripnetdStartStop.Text = "Start";
			this.btnTripnetdStartStop.UseVisualStyleBackColor = true;
			this.btnTripnetdStartStop.Click += new System.EventHandler( this.btnTripnetd_Click );
			// 
			// btnTripdInstall
			// 
			this.btnTripdInstall.Location = new System.Drawing.Point( 315, 14 );
			this.btnTripdInstall.Name = "btnTripdInstall";
			this.btnTripdInstall.Size = new System.Drawing.Size( 75, 23 );
			this.btnTripdInstall.TabIndex = 4;
			this.btnTripdInstall.Text = "Install";
			this.btnTripdInstall.UseVisualStyleBackColor = true;
			this.btnTripdInstall.Click += new System.EventHandler( this.btnTripdInstall_Click );
			// 
			// btnTripnetdInstall
			// 
			this.btnTripnetdInstall.Location = new System.Drawing.Point( 315, 46 );
			this.btnTripnetdInstall.Name = "btnTripnetdInstall";
			this.btnTripnetdInstall.Size = new System.Drawing.Size( 75, 23 );
			this.btnTripnetdInstall.TabIndex = 5;
			this.btnTripnetdInstall.Text = "Install";
			this.btnTripnetdInstall.UseVisualStyleBackColor = true;
			this.btnTripnetdInstall.Click += new System.EventHandler( this.btnTripnetdInstall_Click );
			// 
			// statusStrip1
			// 
			this.statusStrip1.Items.AddRange( new System.Windows.Forms.ToolStripItem[] {
				this.lblStatusMessage} );
			this.statusStrip1.Location = new System.Drawing.Point( 0, 88 );
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new System.Drawing.Size( 408, 22 );
			this.statusStrip1.SizingGrip = false;
			this.statusStrip1.TabIndex = 6;
			this.statusStrip1.Text = "statusMessage";
			// 
			// lblStatusMessage
			// 
			this.lblStatusMessage.Name = "lblStatusMessage";
			this.lblStatusMessage.Size = new System.Drawing.Size( 48, 17 );
			this.lblStatusMessage.Text = "Ready...";
			// 
			// ServiceControlForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size( 408, 110 );
			this.Controls.Add( this.statusStrip1 );
			this.Controls.Add( this.btnTripnetdInstall );
			this.Controls.Add( this.btnTripdInstall );
			this.Controls.Add( this.btnTripnetdStartStop );
			this.Controls.Add( this.btnTripdStartStop );
			this.Controls.Add( this.lblTripnetd );
			this.Controls.Add( this.lblTripd );
			this.Icon = ( (System.Drawing.Icon)( resources.GetObject( "$this.Icon" ) ) );
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ServiceControlForm";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "TRIPsystem Service Control";
			this.Load += new System.EventHandler( this.ServiceControlForm_Load );
			this.statusStrip1.ResumeLayout( false );
			this.statusStrip1.PerformLayout();
			this.ResumeLayout( false );
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.Label lblTripd;
		private System.Windows.Forms.Label lblTripnetd;
		private System.Windows.Forms.Button btnTripdStartStop;
		private System.Windows.Forms.Button btnTripnetdStartStop;
		private System.Windows.Forms.Button btnTripdInstall;
		private System.Windows.Forms.Button btnTripnetdInstall;
		private System.Windows.Forms.StatusStrip statusStrip1;
		private System.Windows.Forms.ToolStripStatusLabel lblStatusMessage;
	}
}
