namespace bgapi2_capture_cs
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.splitContainer3 = new System.Windows.Forms.SplitContainer();
            this.splitContainer4 = new System.Windows.Forms.SplitContainer();
            this.splitContainer5 = new System.Windows.Forms.SplitContainer();
            this.pictureBox_main = new System.Windows.Forms.PictureBox();
            this.pictureBox_sub = new System.Windows.Forms.PictureBox();
            this.ResultBox = new System.Windows.Forms.ListView();
            this.pictureBox_result = new System.Windows.Forms.PictureBox();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.numericUpDown_classthresholdvalue = new System.Windows.Forms.NumericUpDown();
            this.numericUpDown_gamma = new System.Windows.Forms.NumericUpDown();
            this.numericUpDown_framerate = new System.Windows.Forms.NumericUpDown();
            this.numericUpDown_gain = new System.Windows.Forms.NumericUpDown();
            this.numericUpDown_exposure = new System.Windows.Forms.NumericUpDown();
            this.comboBox_classthreshold = new System.Windows.Forms.ComboBox();
            this.label_predicttime = new System.Windows.Forms.Label();
            this.label_modelinfo = new System.Windows.Forms.Label();
            this.button_modelload = new System.Windows.Forms.Button();
            this.comboBox_modelpath = new System.Windows.Forms.ComboBox();
            this.label_gamma = new System.Windows.Forms.Label();
            this.checkBox_gamma = new System.Windows.Forms.CheckBox();
            this.label_resized = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.button_close = new System.Windows.Forms.Button();
            this.label_fps = new System.Windows.Forms.Label();
            this.label_framerate = new System.Windows.Forms.Label();
            this.checkBox_framerate = new System.Windows.Forms.CheckBox();
            this.button_whitebalance = new System.Windows.Forms.Button();
            this.button_open = new System.Windows.Forms.Button();
            this.button_sendtrigger = new System.Windows.Forms.Button();
            this.comboBox_cam = new System.Windows.Forms.ComboBox();
            this.button_save = new System.Windows.Forms.Button();
            this.button_triggermode = new System.Windows.Forms.Button();
            this.label_gain = new System.Windows.Forms.Label();
            this.label_exposure = new System.Windows.Forms.Label();
            this.LogBox = new System.Windows.Forms.ListView();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.timer_displayrefresh = new System.Windows.Forms.Timer(this.components);
            this.timer_framerate = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer3)).BeginInit();
            this.splitContainer3.Panel1.SuspendLayout();
            this.splitContainer3.Panel2.SuspendLayout();
            this.splitContainer3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer4)).BeginInit();
            this.splitContainer4.Panel1.SuspendLayout();
            this.splitContainer4.Panel2.SuspendLayout();
            this.splitContainer4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer5)).BeginInit();
            this.splitContainer5.Panel1.SuspendLayout();
            this.splitContainer5.Panel2.SuspendLayout();
            this.splitContainer5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_main)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_sub)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_result)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_classthresholdvalue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_gamma)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_framerate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_gain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_exposure)).BeginInit();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainer1.IsSplitterFixed = true;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer1.Panel1.Controls.Add(this.splitContainer3);
            this.splitContainer1.Panel1.Resize += new System.EventHandler(this.splitContainer1_Panel1_Resize);
            this.splitContainer1.Panel1MinSize = 16;
            this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
            this.splitContainer1.Panel2MinSize = 157;
            this.splitContainer1.Size = new System.Drawing.Size(1424, 761);
            this.splitContainer1.SplitterDistance = 559;
            this.splitContainer1.TabIndex = 5;
            this.splitContainer1.TabStop = false;
            // 
            // splitContainer3
            // 
            this.splitContainer3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.splitContainer3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer3.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainer3.Location = new System.Drawing.Point(0, 0);
            this.splitContainer3.Name = "splitContainer3";
            this.splitContainer3.Panel1.Controls.Add(this.splitContainer4);
            this.splitContainer3.Panel2.Controls.Add(this.pictureBox_result);
            this.splitContainer3.Size = new System.Drawing.Size(1424, 559);
            this.splitContainer3.SplitterDistance = 891;
            this.splitContainer3.SplitterWidth = 7;
            this.splitContainer3.TabIndex = 0;
            this.splitContainer3.TabStop = false;
            this.splitContainer3.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitContainer3_SplitterMoved);
            // 
            // splitContainer4
            // 
            this.splitContainer4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer4.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainer4.IsSplitterFixed = true;
            this.splitContainer4.Location = new System.Drawing.Point(0, 0);
            this.splitContainer4.Name = "splitContainer4";
            this.splitContainer4.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer4.Panel1.Controls.Add(this.splitContainer5);
            this.splitContainer4.Panel2.Controls.Add(this.ResultBox);
            this.splitContainer4.Size = new System.Drawing.Size(889, 557);
            this.splitContainer4.SplitterDistance = 374;
            this.splitContainer4.SplitterWidth = 1;
            this.splitContainer4.TabIndex = 34;
            this.splitContainer4.TabStop = false;
            // 
            // splitContainer5
            // 
            this.splitContainer5.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.splitContainer5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer5.Location = new System.Drawing.Point(0, 0);
            this.splitContainer5.Margin = new System.Windows.Forms.Padding(2);
            this.splitContainer5.Name = "splitContainer5";
            this.splitContainer5.Panel1.Controls.Add(this.pictureBox_main);
            this.splitContainer5.Panel2.Controls.Add(this.pictureBox_sub);
            this.splitContainer5.Size = new System.Drawing.Size(889, 374);
            this.splitContainer5.SplitterDistance = 439;
            this.splitContainer5.SplitterWidth = 7;
            this.splitContainer5.TabIndex = 0;
            this.splitContainer5.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitContainer3_SplitterMoved);
            // 
            // pictureBox_main
            // 
            this.pictureBox_main.Location = new System.Drawing.Point(0, 0);
            this.pictureBox_main.Name = "pictureBox_main";
            this.pictureBox_main.Size = new System.Drawing.Size(320, 240);
            this.pictureBox_main.TabIndex = 0;
            this.pictureBox_main.TabStop = false;
            this.pictureBox_main.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBox_main_Paint);
            this.pictureBox_main.MouseClick += new System.Windows.Forms.MouseEventHandler(this.pictureBox_main_MouseClick);
            // 
            // pictureBox_sub
            // 
            this.pictureBox_sub.Location = new System.Drawing.Point(0, 0);
            this.pictureBox_sub.Name = "pictureBox_sub";
            this.pictureBox_sub.Size = new System.Drawing.Size(320, 240);
            this.pictureBox_sub.TabIndex = 0;
            this.pictureBox_sub.TabStop = false;
            this.pictureBox_sub.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBox_sub_Paint);
            this.pictureBox_sub.MouseClick += new System.Windows.Forms.MouseEventHandler(this.pictureBox_main_MouseClick);
            // 
            // ResultBox
            // 
            this.ResultBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.ResultBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ResultBox.Font = new System.Drawing.Font("MS UI Gothic", 20F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.ResultBox.FullRowSelect = true;
            this.ResultBox.GridLines = true;
            this.ResultBox.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.ResultBox.HideSelection = false;
            this.ResultBox.Location = new System.Drawing.Point(0, 0);
            this.ResultBox.Margin = new System.Windows.Forms.Padding(2);
            this.ResultBox.Name = "ResultBox";
            this.ResultBox.OwnerDraw = true;
            this.ResultBox.Size = new System.Drawing.Size(889, 182);
            this.ResultBox.TabIndex = 0;
            this.ResultBox.UseCompatibleStateImageBehavior = false;
            this.ResultBox.View = System.Windows.Forms.View.Details;
            this.ResultBox.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.ResultBox_DrawSubItem);
            // 
            // pictureBox_result
            // 
            this.pictureBox_result.Location = new System.Drawing.Point(0, 0);
            this.pictureBox_result.Name = "pictureBox_result";
            this.pictureBox_result.Size = new System.Drawing.Size(320, 240);
            this.pictureBox_result.TabIndex = 0;
            this.pictureBox_result.TabStop = false;
            this.pictureBox_result.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBox_result_Paint);
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer2.IsSplitterFixed = true;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer2.Panel1.Controls.Add(this.numericUpDown_classthresholdvalue);
            this.splitContainer2.Panel1.Controls.Add(this.numericUpDown_gamma);
            this.splitContainer2.Panel1.Controls.Add(this.numericUpDown_framerate);
            this.splitContainer2.Panel1.Controls.Add(this.numericUpDown_gain);
            this.splitContainer2.Panel1.Controls.Add(this.numericUpDown_exposure);
            this.splitContainer2.Panel1.Controls.Add(this.comboBox_classthreshold);
            this.splitContainer2.Panel1.Controls.Add(this.label_predicttime);
            this.splitContainer2.Panel1.Controls.Add(this.label_modelinfo);
            this.splitContainer2.Panel1.Controls.Add(this.button_modelload);
            this.splitContainer2.Panel1.Controls.Add(this.comboBox_modelpath);
            this.splitContainer2.Panel1.Controls.Add(this.label_gamma);
            this.splitContainer2.Panel1.Controls.Add(this.checkBox_gamma);
            this.splitContainer2.Panel1.Controls.Add(this.label_resized);
            this.splitContainer2.Panel1.Controls.Add(this.label1);
            this.splitContainer2.Panel1.Controls.Add(this.button_close);
            this.splitContainer2.Panel1.Controls.Add(this.label_fps);
            this.splitContainer2.Panel1.Controls.Add(this.label_framerate);
            this.splitContainer2.Panel1.Controls.Add(this.checkBox_framerate);
            this.splitContainer2.Panel1.Controls.Add(this.button_whitebalance);
            this.splitContainer2.Panel1.Controls.Add(this.button_open);
            this.splitContainer2.Panel1.Controls.Add(this.button_sendtrigger);
            this.splitContainer2.Panel1.Controls.Add(this.comboBox_cam);
            this.splitContainer2.Panel1.Controls.Add(this.button_save);
            this.splitContainer2.Panel1.Controls.Add(this.button_triggermode);
            this.splitContainer2.Panel1.Controls.Add(this.label_gain);
            this.splitContainer2.Panel1.Controls.Add(this.label_exposure);
            this.splitContainer2.Panel1MinSize = 55;
            this.splitContainer2.Panel2.Controls.Add(this.LogBox);
            this.splitContainer2.Panel2MinSize = 98;
            this.splitContainer2.Size = new System.Drawing.Size(1424, 198);
            this.splitContainer2.SplitterDistance = 92;
            this.splitContainer2.SplitterWidth = 1;
            this.splitContainer2.TabIndex = 0;
            this.splitContainer2.TabStop = false;
            // 
            // numericUpDown_classthresholdvalue
            // 
            this.numericUpDown_classthresholdvalue.DecimalPlaces = 2;
            this.numericUpDown_classthresholdvalue.Enabled = false;
            this.numericUpDown_classthresholdvalue.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.numericUpDown_classthresholdvalue.Location = new System.Drawing.Point(1131, 31);
            this.numericUpDown_classthresholdvalue.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDown_classthresholdvalue.Name = "numericUpDown_classthresholdvalue";
            this.numericUpDown_classthresholdvalue.Size = new System.Drawing.Size(72, 19);
            this.numericUpDown_classthresholdvalue.TabIndex = 1;
            this.numericUpDown_classthresholdvalue.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numericUpDown_classthresholdvalue.Value = new decimal(new int[] {
            5,
            0,
            0,
            65536});
            this.numericUpDown_classthresholdvalue.ValueChanged += new System.EventHandler(this.classthresholdvalue_ValueChanged);
            // 
            // numericUpDown_gamma
            // 
            this.numericUpDown_gamma.DecimalPlaces = 2;
            this.numericUpDown_gamma.Enabled = false;
            this.numericUpDown_gamma.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.numericUpDown_gamma.Location = new System.Drawing.Point(871, 5);
            this.numericUpDown_gamma.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDown_gamma.Name = "numericUpDown_gamma";
            this.numericUpDown_gamma.Size = new System.Drawing.Size(50, 19);
            this.numericUpDown_gamma.TabIndex = 1;
            this.numericUpDown_gamma.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numericUpDown_gamma.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDown_gamma.ValueChanged += new System.EventHandler(this.numericUpDown_gamma_ValueChanged);
            // 
            // numericUpDown_framerate
            // 
            this.numericUpDown_framerate.Enabled = false;
            this.numericUpDown_framerate.Location = new System.Drawing.Point(655, 5);
            this.numericUpDown_framerate.Name = "numericUpDown_framerate";
            this.numericUpDown_framerate.Size = new System.Drawing.Size(50, 19);
            this.numericUpDown_framerate.TabIndex = 1;
            this.numericUpDown_framerate.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numericUpDown_framerate.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numericUpDown_framerate.ValueChanged += new System.EventHandler(this.numericUpDown_framerate_ValueChanged);
            // 
            // numericUpDown_gain
            // 
            this.numericUpDown_gain.DecimalPlaces = 2;
            this.numericUpDown_gain.Enabled = false;
            this.numericUpDown_gain.Location = new System.Drawing.Point(439, 5);
            this.numericUpDown_gain.Name = "numericUpDown_gain";
            this.numericUpDown_gain.Size = new System.Drawing.Size(75, 19);
            this.numericUpDown_gain.TabIndex = 1;
            this.numericUpDown_gain.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numericUpDown_gain.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDown_gain.ValueChanged += new System.EventHandler(this.numericUpDown_gain_ValueChanged);
            // 
            // numericUpDown_exposure
            // 
            this.numericUpDown_exposure.Enabled = false;
            this.numericUpDown_exposure.Location = new System.Drawing.Point(324, 5);
            this.numericUpDown_exposure.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.numericUpDown_exposure.Name = "numericUpDown_exposure";
            this.numericUpDown_exposure.Size = new System.Drawing.Size(75, 19);
            this.numericUpDown_exposure.TabIndex = 36;
            this.numericUpDown_exposure.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numericUpDown_exposure.Value = new decimal(new int[] {
            16000,
            0,
            0,
            0});
            this.numericUpDown_exposure.ValueChanged += new System.EventHandler(this.numericUpDown_exposure_ValueChanged);
            // 
            // comboBox_classthreshold
            // 
            this.comboBox_classthreshold.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_classthreshold.Enabled = false;
            this.comboBox_classthreshold.FormattingEnabled = true;
            this.comboBox_classthreshold.Location = new System.Drawing.Point(930, 31);
            this.comboBox_classthreshold.Name = "comboBox_classthreshold";
            this.comboBox_classthreshold.Size = new System.Drawing.Size(195, 20);
            this.comboBox_classthreshold.TabIndex = 34;
            this.comboBox_classthreshold.TextChanged += new System.EventHandler(this.comboBox_classthreshold_TextChanged);
            this.comboBox_classthreshold.SelectedIndexChanged += new System.EventHandler(this.comboBox_classthreshold_TextChanged);
            this.comboBox_classthreshold.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.comboBox_classthreshold_MouseWheel);
            // 
            // label_predicttime
            // 
            this.label_predicttime.AutoSize = true;
            this.label_predicttime.Font = new System.Drawing.Font("MS UI Gothic", 10F);
            this.label_predicttime.Location = new System.Drawing.Point(1209, 33);
            this.label_predicttime.Name = "label_predicttime";
            this.label_predicttime.Size = new System.Drawing.Size(147, 14);
            this.label_predicttime.TabIndex = 33;
            this.label_predicttime.Text = "Predict processing time:";
            // 
            // label_modelinfo
            // 
            this.label_modelinfo.AutoSize = true;
            this.label_modelinfo.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label_modelinfo.Location = new System.Drawing.Point(1209, 5);
            this.label_modelinfo.Name = "label_modelinfo";
            this.label_modelinfo.Size = new System.Drawing.Size(51, 16);
            this.label_modelinfo.TabIndex = 32;
            this.label_modelinfo.Text = "model";
            // 
            // button_modelload
            // 
            this.button_modelload.Enabled = false;
            this.button_modelload.Location = new System.Drawing.Point(1131, 3);
            this.button_modelload.Name = "button_modelload";
            this.button_modelload.Size = new System.Drawing.Size(75, 23);
            this.button_modelload.TabIndex = 31;
            this.button_modelload.Text = "Load";
            this.button_modelload.UseVisualStyleBackColor = true;
            this.button_modelload.Click += new System.EventHandler(this.button_modelload_Click);
            // 
            // comboBox_modelpath
            // 
            this.comboBox_modelpath.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_modelpath.Enabled = false;
            this.comboBox_modelpath.FormattingEnabled = true;
            this.comboBox_modelpath.Location = new System.Drawing.Point(930, 5);
            this.comboBox_modelpath.Name = "comboBox_modelpath";
            this.comboBox_modelpath.Size = new System.Drawing.Size(195, 20);
            this.comboBox_modelpath.TabIndex = 30;
            // 
            // label_gamma
            // 
            this.label_gamma.AutoSize = true;
            this.label_gamma.Location = new System.Drawing.Point(778, 7);
            this.label_gamma.Name = "label_gamma";
            this.label_gamma.Size = new System.Drawing.Size(43, 12);
            this.label_gamma.TabIndex = 29;
            this.label_gamma.Text = "Gamma";
            // 
            // checkBox_gamma
            // 
            this.checkBox_gamma.AutoSize = true;
            this.checkBox_gamma.Enabled = false;
            this.checkBox_gamma.Location = new System.Drawing.Point(827, 7);
            this.checkBox_gamma.Name = "checkBox_gamma";
            this.checkBox_gamma.Size = new System.Drawing.Size(40, 16);
            this.checkBox_gamma.TabIndex = 27;
            this.checkBox_gamma.Text = "Off";
            this.checkBox_gamma.UseVisualStyleBackColor = true;
            this.checkBox_gamma.CheckedChanged += new System.EventHandler(this.checkBox_gamma_CheckedChanged);
            // 
            // label_resized
            // 
            this.label_resized.Location = new System.Drawing.Point(635, 34);
            this.label_resized.Name = "label_resized";
            this.label_resized.Size = new System.Drawing.Size(70, 12);
            this.label_resized.TabIndex = 26;
            this.label_resized.Text = "[Resize:Off]";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label1.Location = new System.Drawing.Point(751, 7);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(21, 12);
            this.label1.TabIndex = 21;
            this.label1.Text = "fps";
            // 
            // button_close
            // 
            this.button_close.Enabled = false;
            this.button_close.Location = new System.Drawing.Point(84, 29);
            this.button_close.Name = "button_close";
            this.button_close.Size = new System.Drawing.Size(75, 23);
            this.button_close.TabIndex = 24;
            this.button_close.Text = "Close";
            this.button_close.UseVisualStyleBackColor = true;
            this.button_close.Click += new System.EventHandler(this.button_close_Click);
            // 
            // label_fps
            // 
            this.label_fps.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label_fps.Location = new System.Drawing.Point(711, 5);
            this.label_fps.Name = "label_fps";
            this.label_fps.Size = new System.Drawing.Size(34, 16);
            this.label_fps.TabIndex = 13;
            this.label_fps.Text = "0.0";
            this.label_fps.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label_framerate
            // 
            this.label_framerate.AutoSize = true;
            this.label_framerate.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label_framerate.Location = new System.Drawing.Point(520, 7);
            this.label_framerate.Name = "label_framerate";
            this.label_framerate.Size = new System.Drawing.Size(85, 12);
            this.label_framerate.TabIndex = 18;
            this.label_framerate.Text = "FrameRate(fps)";
            // 
            // checkBox_framerate
            // 
            this.checkBox_framerate.Enabled = false;
            this.checkBox_framerate.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.checkBox_framerate.Location = new System.Drawing.Point(611, 7);
            this.checkBox_framerate.Name = "checkBox_framerate";
            this.checkBox_framerate.Size = new System.Drawing.Size(40, 19);
            this.checkBox_framerate.TabIndex = 20;
            this.checkBox_framerate.Text = "Off";
            this.checkBox_framerate.UseVisualStyleBackColor = true;
            this.checkBox_framerate.CheckedChanged += new System.EventHandler(this.checkBox_framerate_CheckedChanged);
            // 
            // button_whitebalance
            // 
            this.button_whitebalance.Enabled = false;
            this.button_whitebalance.Location = new System.Drawing.Point(522, 29);
            this.button_whitebalance.Name = "button_whitebalance";
            this.button_whitebalance.Size = new System.Drawing.Size(107, 23);
            this.button_whitebalance.TabIndex = 23;
            this.button_whitebalance.Text = "WhiteBalance";
            this.button_whitebalance.UseVisualStyleBackColor = true;
            this.button_whitebalance.Click += new System.EventHandler(this.button_whitebalance_Click);
            // 
            // button_open
            // 
            this.button_open.Location = new System.Drawing.Point(3, 29);
            this.button_open.Name = "button_open";
            this.button_open.Size = new System.Drawing.Size(75, 23);
            this.button_open.TabIndex = 25;
            this.button_open.Text = "Open";
            this.button_open.UseVisualStyleBackColor = true;
            this.button_open.Click += new System.EventHandler(this.button_open_Click);
            // 
            // button_sendtrigger
            // 
            this.button_sendtrigger.Enabled = false;
            this.button_sendtrigger.Location = new System.Drawing.Point(407, 29);
            this.button_sendtrigger.Name = "button_sendtrigger";
            this.button_sendtrigger.Size = new System.Drawing.Size(107, 23);
            this.button_sendtrigger.TabIndex = 8;
            this.button_sendtrigger.Text = "Send Trigger";
            this.button_sendtrigger.UseVisualStyleBackColor = true;
            this.button_sendtrigger.Click += new System.EventHandler(this.button_sendtrigger_Click);
            // 
            // comboBox_cam
            // 
            this.comboBox_cam.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_cam.FormattingEnabled = true;
            this.comboBox_cam.Location = new System.Drawing.Point(3, 4);
            this.comboBox_cam.Name = "comboBox_cam";
            this.comboBox_cam.Size = new System.Drawing.Size(237, 20);
            this.comboBox_cam.TabIndex = 24;
            // 
            // button_save
            // 
            this.button_save.Enabled = false;
            this.button_save.Location = new System.Drawing.Point(165, 29);
            this.button_save.Name = "button_save";
            this.button_save.Size = new System.Drawing.Size(75, 23);
            this.button_save.TabIndex = 4;
            this.button_save.Text = "Save";
            this.button_save.UseVisualStyleBackColor = true;
            this.button_save.Click += new System.EventHandler(this.button_save_Click);
            // 
            // button_triggermode
            // 
            this.button_triggermode.Enabled = false;
            this.button_triggermode.Location = new System.Drawing.Point(248, 29);
            this.button_triggermode.Name = "button_triggermode";
            this.button_triggermode.Size = new System.Drawing.Size(151, 23);
            this.button_triggermode.TabIndex = 7;
            this.button_triggermode.Text = "TriggerMode:Off";
            this.button_triggermode.UseVisualStyleBackColor = true;
            this.button_triggermode.Click += new System.EventHandler(this.button_triggermode_Click);
            // 
            // label_gain
            // 
            this.label_gain.AutoSize = true;
            this.label_gain.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label_gain.Location = new System.Drawing.Point(405, 7);
            this.label_gain.Name = "label_gain";
            this.label_gain.Size = new System.Drawing.Size(28, 12);
            this.label_gain.TabIndex = 16;
            this.label_gain.Text = "Gain";
            // 
            // label_exposure
            // 
            this.label_exposure.AutoSize = true;
            this.label_exposure.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label_exposure.Location = new System.Drawing.Point(246, 7);
            this.label_exposure.Name = "label_exposure";
            this.label_exposure.Size = new System.Drawing.Size(72, 12);
            this.label_exposure.TabIndex = 14;
            this.label_exposure.Text = "Exposure(us)";
            // 
            // LogBox
            // 
            this.LogBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.LogBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LogBox.FullRowSelect = true;
            this.LogBox.GridLines = true;
            this.LogBox.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.LogBox.HideSelection = false;
            this.LogBox.Location = new System.Drawing.Point(0, 0);
            this.LogBox.Name = "LogBox";
            this.LogBox.Size = new System.Drawing.Size(1424, 105);
            this.LogBox.TabIndex = 0;
            this.LogBox.UseCompatibleStateImageBehavior = false;
            this.LogBox.View = System.Windows.Forms.View.Details;
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(this.saveFileDialog_FileOk);
            // 
            // timer_displayrefresh
            // 
            this.timer_displayrefresh.Interval = 32;
            this.timer_displayrefresh.Tick += new System.EventHandler(this.timer_displayrefresh_Tick);
            // 
            // timer_framerate
            // 
            this.timer_framerate.Interval = 1000;
            this.timer_framerate.Tick += new System.EventHandler(this.timer_framerate_Tick);
            // 
            // Form1
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(1424, 761);
            this.Controls.Add(this.splitContainer1);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimizeBox = false;
            this.Name = "Form1";
            this.Text = "BGAPI2 with DravaTor C# Sample";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer3.Panel1.ResumeLayout(false);
            this.splitContainer3.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer3)).EndInit();
            this.splitContainer3.ResumeLayout(false);
            this.splitContainer4.Panel1.ResumeLayout(false);
            this.splitContainer4.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer4)).EndInit();
            this.splitContainer4.ResumeLayout(false);
            this.splitContainer5.Panel1.ResumeLayout(false);
            this.splitContainer5.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer5)).EndInit();
            this.splitContainer5.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_main)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_sub)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_result)).EndInit();
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel1.PerformLayout();
            this.splitContainer2.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_classthresholdvalue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_gamma)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_framerate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_gain)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_exposure)).EndInit();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Button button_triggermode;
        private System.Windows.Forms.Button button_sendtrigger;
        private System.Windows.Forms.Timer timer_displayrefresh;
        private System.Windows.Forms.Timer timer_framerate;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label_fps;
        private System.Windows.Forms.CheckBox checkBox_framerate;
        private System.Windows.Forms.Label label_framerate;
        private System.Windows.Forms.Label label_gain;
        private System.Windows.Forms.Label label_exposure;
        private System.Windows.Forms.ListView LogBox;
        private System.Windows.Forms.Button button_whitebalance;
        private System.Windows.Forms.ComboBox comboBox_cam;
        private System.Windows.Forms.Label label_resized;
        private System.Windows.Forms.Button button_close;
        private System.Windows.Forms.Button button_open;
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
        private System.Windows.Forms.Button button_save;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.PictureBox pictureBox_main;
        private System.Windows.Forms.CheckBox checkBox_gamma;
        private System.Windows.Forms.Label label_gamma;
        private System.Windows.Forms.ComboBox comboBox_modelpath;
        private System.Windows.Forms.Button button_modelload;
        private System.Windows.Forms.Label label_modelinfo;
        private System.Windows.Forms.SplitContainer splitContainer3;
        private System.Windows.Forms.SplitContainer splitContainer4;
        private System.Windows.Forms.Label label_predicttime;
        private System.Windows.Forms.PictureBox pictureBox_result;
        private System.Windows.Forms.ComboBox comboBox_classthreshold;
        private System.Windows.Forms.NumericUpDown numericUpDown_exposure;
        private System.Windows.Forms.NumericUpDown numericUpDown_gain;
        private System.Windows.Forms.NumericUpDown numericUpDown_framerate;
        private System.Windows.Forms.NumericUpDown numericUpDown_gamma;
        private System.Windows.Forms.NumericUpDown numericUpDown_classthresholdvalue;
        private System.Windows.Forms.SplitContainer splitContainer5;
        private System.Windows.Forms.ListView ResultBox;
        private System.Windows.Forms.PictureBox pictureBox_sub;
    }
}
