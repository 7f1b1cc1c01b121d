namespace ic35_capture_cs
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.button_close = new System.Windows.Forms.Button();
            this.button_open = new System.Windows.Forms.Button();
            this.icImagingControl1 = new TIS.Imaging.ICImagingControl();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.pictureBox_result = new System.Windows.Forms.PictureBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.check_saveimage = new System.Windows.Forms.CheckBox();
            this.button_propety = new System.Windows.Forms.Button();
            this.button_device = new System.Windows.Forms.Button();
            this.numericUpDown_classthresholdvalue = new System.Windows.Forms.NumericUpDown();
            this.comboBox_classthreshold = new System.Windows.Forms.ComboBox();
            this.label_predicttime = new System.Windows.Forms.Label();
            this.label_modelinfo = new System.Windows.Forms.Label();
            this.button_modelload = new System.Windows.Forms.Button();
            this.comboBox_modelpath = new System.Windows.Forms.ComboBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.label_Judgement = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.icImagingControl1)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_result)).BeginInit();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_classthresholdvalue)).BeginInit();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // button_close
            // 
            this.button_close.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.button_close.Location = new System.Drawing.Point(168, 17);
            this.button_close.Name = "button_close";
            this.button_close.Size = new System.Drawing.Size(96, 36);
            this.button_close.TabIndex = 24;
            this.button_close.Text = "停止";
            this.button_close.UseVisualStyleBackColor = true;
            this.button_close.Click += new System.EventHandler(this.button_close_Click);
            // 
            // button_open
            // 
            this.button_open.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.button_open.Location = new System.Drawing.Point(30, 17);
            this.button_open.Name = "button_open";
            this.button_open.Size = new System.Drawing.Size(96, 36);
            this.button_open.TabIndex = 25;
            this.button_open.Text = "開始";
            this.button_open.UseVisualStyleBackColor = true;
            this.button_open.Click += new System.EventHandler(this.button_open_Click);
            // 
            // icImagingControl1
            // 
            this.icImagingControl1.AutoScroll = true;
            this.icImagingControl1.AutoScrollMinSize = new System.Drawing.Size(150, 150);
            this.icImagingControl1.BackColor = System.Drawing.Color.White;
            this.icImagingControl1.DeviceListChangedExecutionMode = TIS.Imaging.EventExecutionMode.Invoke;
            this.icImagingControl1.DeviceLostExecutionMode = TIS.Imaging.EventExecutionMode.AsyncInvoke;
            this.icImagingControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.icImagingControl1.ImageAvailableExecutionMode = TIS.Imaging.EventExecutionMode.MultiThreaded;
            this.icImagingControl1.LiveDisplayPosition = new System.Drawing.Point(0, 0);
            this.icImagingControl1.Location = new System.Drawing.Point(150, 203);
            this.icImagingControl1.Margin = new System.Windows.Forms.Padding(150, 3, 3, 3);
            this.icImagingControl1.Name = "icImagingControl1";
            this.icImagingControl1.ScrollbarsEnabled = true;
            this.icImagingControl1.Size = new System.Drawing.Size(553, 664);
            this.icImagingControl1.TabIndex = 2;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.pictureBox_result, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.icImagingControl1, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.groupBox1, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.groupBox3, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 200F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 670F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 33F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(1413, 1009);
            this.tableLayoutPanel1.TabIndex = 6;
            // 
            // pictureBox_result
            // 
            this.pictureBox_result.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBox_result.Location = new System.Drawing.Point(709, 203);
            this.pictureBox_result.Name = "pictureBox_result";
            this.pictureBox_result.Size = new System.Drawing.Size(701, 664);
            this.pictureBox_result.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox_result.TabIndex = 0;
            this.pictureBox_result.TabStop = false;
            this.pictureBox_result.WaitOnLoad = true;
            // 
            // groupBox1
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.groupBox1, 2);
            this.groupBox1.Controls.Add(this.check_saveimage);
            this.groupBox1.Controls.Add(this.button_propety);
            this.groupBox1.Controls.Add(this.button_device);
            this.groupBox1.Controls.Add(this.numericUpDown_classthresholdvalue);
            this.groupBox1.Controls.Add(this.button_open);
            this.groupBox1.Controls.Add(this.comboBox_classthreshold);
            this.groupBox1.Controls.Add(this.button_close);
            this.groupBox1.Controls.Add(this.label_predicttime);
            this.groupBox1.Controls.Add(this.label_modelinfo);
            this.groupBox1.Controls.Add(this.button_modelload);
            this.groupBox1.Controls.Add(this.comboBox_modelpath);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(3, 873);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(1407, 133);
            this.groupBox1.TabIndex = 4;
            this.groupBox1.TabStop = false;
            // 
            // check_saveimage
            // 
            this.check_saveimage.AutoSize = true;
            this.check_saveimage.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.check_saveimage.Location = new System.Drawing.Point(679, 22);
            this.check_saveimage.Name = "check_saveimage";
            this.check_saveimage.Size = new System.Drawing.Size(106, 20);
            this.check_saveimage.TabIndex = 44;
            this.check_saveimage.Text = "静止画保存";
            this.check_saveimage.UseVisualStyleBackColor = true;
            // 
            // button_propety
            // 
            this.button_propety.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.button_propety.Location = new System.Drawing.Point(484, 17);
            this.button_propety.Name = "button_propety";
            this.button_propety.Size = new System.Drawing.Size(96, 36);
            this.button_propety.TabIndex = 43;
            this.button_propety.Text = "プロパティ";
            this.button_propety.UseVisualStyleBackColor = true;
            this.button_propety.Click += new System.EventHandler(this.button_propety_Click);
            // 
            // button_device
            // 
            this.button_device.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.button_device.Location = new System.Drawing.Point(335, 17);
            this.button_device.Name = "button_device";
            this.button_device.Size = new System.Drawing.Size(96, 36);
            this.button_device.TabIndex = 42;
            this.button_device.Text = "デバイス";
            this.button_device.UseVisualStyleBackColor = true;
            this.button_device.Click += new System.EventHandler(this.button_device_Click);
            // 
            // numericUpDown_classthresholdvalue
            // 
            this.numericUpDown_classthresholdvalue.DecimalPlaces = 2;
            this.numericUpDown_classthresholdvalue.Enabled = false;
            this.numericUpDown_classthresholdvalue.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.numericUpDown_classthresholdvalue.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.numericUpDown_classthresholdvalue.Location = new System.Drawing.Point(152, 78);
            this.numericUpDown_classthresholdvalue.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDown_classthresholdvalue.Name = "numericUpDown_classthresholdvalue";
            this.numericUpDown_classthresholdvalue.Size = new System.Drawing.Size(72, 23);
            this.numericUpDown_classthresholdvalue.TabIndex = 35;
            this.numericUpDown_classthresholdvalue.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numericUpDown_classthresholdvalue.Value = new decimal(new int[] {
            5,
            0,
            0,
            65536});
            this.numericUpDown_classthresholdvalue.ValueChanged += new System.EventHandler(this.classthresholdvalue_ValueChanged);
            // 
            // comboBox_classthreshold
            // 
            this.comboBox_classthreshold.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_classthreshold.Enabled = false;
            this.comboBox_classthreshold.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.comboBox_classthreshold.FormattingEnabled = true;
            this.comboBox_classthreshold.Location = new System.Drawing.Point(30, 77);
            this.comboBox_classthreshold.Name = "comboBox_classthreshold";
            this.comboBox_classthreshold.Size = new System.Drawing.Size(116, 24);
            this.comboBox_classthreshold.TabIndex = 41;
            this.comboBox_classthreshold.TextChanged += new System.EventHandler(this.comboBox_classthreshold_TextChanged);
            this.comboBox_classthreshold.SelectedIndexChanged += new System.EventHandler(this.comboBox_classthreshold_TextChanged);
            this.comboBox_classthreshold.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.comboBox_classthreshold_MouseWheel);
            // 
            // label_predicttime
            // 
            this.label_predicttime.AutoSize = true;
            this.label_predicttime.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label_predicttime.Location = new System.Drawing.Point(230, 81);
            this.label_predicttime.Name = "label_predicttime";
            this.label_predicttime.Size = new System.Drawing.Size(168, 16);
            this.label_predicttime.TabIndex = 40;
            this.label_predicttime.Text = "Predict processing time:";
            // 
            // label_modelinfo
            // 
            this.label_modelinfo.AutoSize = true;
            this.label_modelinfo.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label_modelinfo.Location = new System.Drawing.Point(1149, 22);
            this.label_modelinfo.Name = "label_modelinfo";
            this.label_modelinfo.Size = new System.Drawing.Size(46, 16);
            this.label_modelinfo.TabIndex = 39;
            this.label_modelinfo.Text = "model";
            // 
            // button_modelload
            // 
            this.button_modelload.Enabled = false;
            this.button_modelload.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.button_modelload.Location = new System.Drawing.Point(1071, 18);
            this.button_modelload.Name = "button_modelload";
            this.button_modelload.Size = new System.Drawing.Size(75, 33);
            this.button_modelload.TabIndex = 38;
            this.button_modelload.Text = "Load";
            this.button_modelload.UseVisualStyleBackColor = true;
            this.button_modelload.Click += new System.EventHandler(this.button_modelload_Click);
            // 
            // comboBox_modelpath
            // 
            this.comboBox_modelpath.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_modelpath.Enabled = false;
            this.comboBox_modelpath.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.comboBox_modelpath.FormattingEnabled = true;
            this.comboBox_modelpath.Location = new System.Drawing.Point(870, 18);
            this.comboBox_modelpath.Name = "comboBox_modelpath";
            this.comboBox_modelpath.Size = new System.Drawing.Size(195, 24);
            this.comboBox_modelpath.TabIndex = 37;
            // 
            // groupBox3
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.groupBox3, 2);
            this.groupBox3.Controls.Add(this.label_Judgement);
            this.groupBox3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox3.Location = new System.Drawing.Point(3, 3);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(1407, 194);
            this.groupBox3.TabIndex = 9;
            this.groupBox3.TabStop = false;
            // 
            // label_Judgement
            // 
            this.label_Judgement.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label_Judgement.AutoSize = true;
            this.label_Judgement.Font = new System.Drawing.Font("MS UI Gothic", 48F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label_Judgement.Location = new System.Drawing.Point(704, 42);
            this.label_Judgement.Name = "label_Judgement";
            this.label_Judgement.Size = new System.Drawing.Size(355, 64);
            this.label_Judgement.TabIndex = 7;
            this.label_Judgement.Text = "OK/NG判定";
            // 
            // Form1
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(1413, 1009);
            this.Controls.Add(this.tableLayoutPanel1);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("MS UI Gothic", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimizeBox = false;
            this.Name = "Form1";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            ((System.ComponentModel.ISupportInitialize)(this.icImagingControl1)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_result)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_classthresholdvalue)).EndInit();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Button button_close;
        private System.Windows.Forms.Button button_open;
        private System.Windows.Forms.PictureBox pictureBox_result;
        private TIS.Imaging.ICImagingControl icImagingControl1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.NumericUpDown numericUpDown_classthresholdvalue;
        private System.Windows.Forms.ComboBox comboBox_classthreshold;
        private System.Windows.Forms.Label label_predicttime;
        private System.Windows.Forms.Label label_modelinfo;
        private System.Windows.Forms.Button button_modelload;
        private System.Windows.Forms.ComboBox comboBox_modelpath;
        private System.Windows.Forms.Button button_propety;
        private System.Windows.Forms.Button button_device;
        private System.Windows.Forms.Label label_Judgement;
        private System.Windows.Forms.CheckBox check_saveimage;
        private System.Windows.Forms.GroupBox groupBox3;
    }
}
