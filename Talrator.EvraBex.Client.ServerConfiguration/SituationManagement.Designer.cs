using System.Drawing;
using System;
using System.Collections.Generic;
using static Talrator.EvraBex.Common.Utilities.ServerSettings;
namespace Talrator.EvraBex.Client.ServerConfiguration {
    partial class situationManagement {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle7 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle8 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle9 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle10 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle11 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle12 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle13 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle14 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(situationManagement));
            this.dataGridViewMain = new System.Windows.Forms.DataGridView();
            this.SituationName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DeviceName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.EventType = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.Severity = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.ACKNeeded = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.SituationEnabled = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.groupBoxPelcoConn = new System.Windows.Forms.GroupBox();
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.buttonParentUnCheckAll = new System.Windows.Forms.Button();
            this.buttonPUnackAll = new System.Windows.Forms.Button();
            this.buttonParentCheckAll = new System.Windows.Forms.Button();
            this.buttonParentAckAll = new System.Windows.Forms.Button();
            this.panelSubTypes = new System.Windows.Forms.Panel();
            this.dataGridViewSub = new System.Windows.Forms.DataGridView();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn3 = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.dataGridViewComboBoxColumn1 = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.dataGridViewCheckBoxColumn1 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.dataGridViewCheckBoxColumn2 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.buttonCUnAckAll = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonCAckAll = new System.Windows.Forms.Button();
            this.labelSubHeading = new System.Windows.Forms.Label();
            this.buttonCDisableAll = new System.Windows.Forms.Button();
            this.buttonCEnableAll = new System.Windows.Forms.Button();
            this.bt_Save = new System.Windows.Forms.Button();
            this.bt_Cancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewMain)).BeginInit();
            this.groupBoxPelcoConn.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.panelSubTypes.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewSub)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridViewMain
            // 
            this.dataGridViewMain.AllowUserToAddRows = false;
            this.dataGridViewMain.AllowUserToDeleteRows = false;
            this.dataGridViewMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridViewMain.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewMain.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.SituationName,
            this.DeviceName,
            this.EventType,
            this.Severity,
            this.ACKNeeded,
            this.SituationEnabled});
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.Color.White;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridViewMain.DefaultCellStyle = dataGridViewCellStyle1;
            this.dataGridViewMain.Location = new System.Drawing.Point(3, 32);
            this.dataGridViewMain.Name = "dataGridViewMain";
            this.dataGridViewMain.Size = new System.Drawing.Size(841, 299);
            this.dataGridViewMain.TabIndex = 0;
            this.dataGridViewMain.SelectionChanged += new System.EventHandler(this.dataGridViewMain_SelectionChanged);
            this.dataGridViewMain.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewMain_CellEndEdit);
            // 
            // SituationName
            // 
            this.SituationName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle2.ForeColor = System.Drawing.Color.Black;
            this.SituationName.DefaultCellStyle = dataGridViewCellStyle2;
            this.SituationName.HeaderText = "Name";
            this.SituationName.Name = "SituationName";
            // 
            // DeviceName
            // 
            this.DeviceName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle3.ForeColor = System.Drawing.Color.Black;
            this.DeviceName.DefaultCellStyle = dataGridViewCellStyle3;
            this.DeviceName.HeaderText = "Device Name";
            this.DeviceName.Name = "DeviceName";
            // 
            // EventType
            // 
            this.EventType.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle4.ForeColor = System.Drawing.Color.Black;
            this.EventType.DefaultCellStyle = dataGridViewCellStyle4;
            this.EventType.HeaderText = "Event Type";
            this.EventType.Name = "EventType";
            this.EventType.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.EventType.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // Severity
            // 
            this.Severity.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle5.ForeColor = System.Drawing.Color.Black;
            this.Severity.DefaultCellStyle = dataGridViewCellStyle5;
            this.Severity.FillWeight = 40F;
            this.Severity.HeaderText = "Severity";
            this.Severity.Items.AddRange(new object[] {
            "Critical",
            "High",
            "Medium",
            "Low",
            "Info"});
            this.Severity.Name = "Severity";
            // 
            // ACKNeeded
            // 
            this.ACKNeeded.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle6.ForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle6.NullValue = false;
            this.ACKNeeded.DefaultCellStyle = dataGridViewCellStyle6;
            this.ACKNeeded.FillWeight = 60F;
            this.ACKNeeded.HeaderText = "ACK Needed";
            this.ACKNeeded.Name = "ACKNeeded";
            // 
            // SituationEnabled
            // 
            this.SituationEnabled.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle7.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle7.ForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle7.NullValue = false;
            this.SituationEnabled.DefaultCellStyle = dataGridViewCellStyle7;
            this.SituationEnabled.FillWeight = 45F;
            this.SituationEnabled.HeaderText = "Enabled";
            this.SituationEnabled.Name = "SituationEnabled";
            // 
            // groupBoxPelcoConn
            // 
            this.groupBoxPelcoConn.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxPelcoConn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(68)))), ((int)(((byte)(68)))), ((int)(((byte)(68)))));
            this.groupBoxPelcoConn.Controls.Add(this.splitContainer);
            this.groupBoxPelcoConn.Controls.Add(this.bt_Save);
            this.groupBoxPelcoConn.Controls.Add(this.bt_Cancel);
            this.groupBoxPelcoConn.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBoxPelcoConn.ForeColor = System.Drawing.Color.White;
            this.groupBoxPelcoConn.Location = new System.Drawing.Point(12, 12);
            this.groupBoxPelcoConn.Name = "groupBoxPelcoConn";
            this.groupBoxPelcoConn.Size = new System.Drawing.Size(859, 608);
            this.groupBoxPelcoConn.TabIndex = 23;
            this.groupBoxPelcoConn.TabStop = false;
            this.groupBoxPelcoConn.Text = "Pelco Situations";
            // 
            // splitContainer
            // 
            this.splitContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer.Location = new System.Drawing.Point(6, 21);
            this.splitContainer.Name = "splitContainer";
            this.splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.dataGridViewMain);
            this.splitContainer.Panel1.Controls.Add(this.buttonParentUnCheckAll);
            this.splitContainer.Panel1.Controls.Add(this.buttonPUnackAll);
            this.splitContainer.Panel1.Controls.Add(this.buttonParentCheckAll);
            this.splitContainer.Panel1.Controls.Add(this.buttonParentAckAll);
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.panelSubTypes);
            this.splitContainer.Size = new System.Drawing.Size(847, 552);
            this.splitContainer.SplitterDistance = 334;
            this.splitContainer.TabIndex = 44;
            // 
            // buttonParentUnCheckAll
            // 
            this.buttonParentUnCheckAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonParentUnCheckAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonParentUnCheckAll.ForeColor = System.Drawing.Color.Black;
            this.buttonParentUnCheckAll.Location = new System.Drawing.Point(769, 3);
            this.buttonParentUnCheckAll.Name = "buttonParentUnCheckAll";
            this.buttonParentUnCheckAll.Size = new System.Drawing.Size(75, 23);
            this.buttonParentUnCheckAll.TabIndex = 40;
            this.buttonParentUnCheckAll.Text = "Disable All";
            this.buttonParentUnCheckAll.UseVisualStyleBackColor = true;
            this.buttonParentUnCheckAll.Click += new System.EventHandler(this.buttonParentUnCheckAll_Click);
            // 
            // buttonPUnackAll
            // 
            this.buttonPUnackAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonPUnackAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonPUnackAll.ForeColor = System.Drawing.Color.Black;
            this.buttonPUnackAll.Location = new System.Drawing.Point(584, 4);
            this.buttonPUnackAll.Name = "buttonPUnackAll";
            this.buttonPUnackAll.Size = new System.Drawing.Size(75, 23);
            this.buttonPUnackAll.TabIndex = 42;
            this.buttonPUnackAll.Text = "Un-Ack All";
            this.buttonPUnackAll.UseVisualStyleBackColor = true;
            this.buttonPUnackAll.Click += new System.EventHandler(this.buttonPUnackAll_Click);
            // 
            // buttonParentCheckAll
            // 
            this.buttonParentCheckAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonParentCheckAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonParentCheckAll.ForeColor = System.Drawing.Color.Black;
            this.buttonParentCheckAll.Location = new System.Drawing.Point(688, 3);
            this.buttonParentCheckAll.Name = "buttonParentCheckAll";
            this.buttonParentCheckAll.Size = new System.Drawing.Size(75, 23);
            this.buttonParentCheckAll.TabIndex = 39;
            this.buttonParentCheckAll.Text = "Enable All";
            this.buttonParentCheckAll.UseVisualStyleBackColor = true;
            this.buttonParentCheckAll.Click += new System.EventHandler(this.buttonParentCheckAll_Click);
            // 
            // buttonParentAckAll
            // 
            this.buttonParentAckAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonParentAckAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonParentAckAll.ForeColor = System.Drawing.Color.Black;
            this.buttonParentAckAll.Location = new System.Drawing.Point(503, 4);
            this.buttonParentAckAll.Name = "buttonParentAckAll";
            this.buttonParentAckAll.Size = new System.Drawing.Size(75, 23);
            this.buttonParentAckAll.TabIndex = 41;
            this.buttonParentAckAll.Text = "Ack All";
            this.buttonParentAckAll.UseVisualStyleBackColor = true;
            this.buttonParentAckAll.Click += new System.EventHandler(this.buttonParentAckAll_Click);
            // 
            // panelSubTypes
            // 
            this.panelSubTypes.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelSubTypes.Controls.Add(this.dataGridViewSub);
            this.panelSubTypes.Controls.Add(this.buttonCUnAckAll);
            this.panelSubTypes.Controls.Add(this.label1);
            this.panelSubTypes.Controls.Add(this.buttonCAckAll);
            this.panelSubTypes.Controls.Add(this.labelSubHeading);
            this.panelSubTypes.Controls.Add(this.buttonCDisableAll);
            this.panelSubTypes.Controls.Add(this.buttonCEnableAll);
            this.panelSubTypes.Location = new System.Drawing.Point(3, 3);
            this.panelSubTypes.Name = "panelSubTypes";
            this.panelSubTypes.Size = new System.Drawing.Size(841, 208);
            this.panelSubTypes.TabIndex = 43;
            // 
            // dataGridViewSub
            // 
            this.dataGridViewSub.AllowUserToAddRows = false;
            this.dataGridViewSub.AllowUserToDeleteRows = false;
            this.dataGridViewSub.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridViewSub.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewSub.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn1,
            this.dataGridViewTextBoxColumn2,
            this.dataGridViewTextBoxColumn3,
            this.dataGridViewComboBoxColumn1,
            this.dataGridViewCheckBoxColumn1,
            this.dataGridViewCheckBoxColumn2});
            dataGridViewCellStyle8.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle8.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle8.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle8.ForeColor = System.Drawing.Color.White;
            dataGridViewCellStyle8.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle8.SelectionForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle8.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridViewSub.DefaultCellStyle = dataGridViewCellStyle8;
            this.dataGridViewSub.Location = new System.Drawing.Point(6, 82);
            this.dataGridViewSub.Name = "dataGridViewSub";
            this.dataGridViewSub.Size = new System.Drawing.Size(832, 123);
            this.dataGridViewSub.TabIndex = 49;
            this.dataGridViewSub.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewSub_CellEndEdit);
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle9.ForeColor = System.Drawing.Color.Black;
            this.dataGridViewTextBoxColumn1.DefaultCellStyle = dataGridViewCellStyle9;
            this.dataGridViewTextBoxColumn1.HeaderText = "Name";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle10.ForeColor = System.Drawing.Color.Black;
            this.dataGridViewTextBoxColumn2.DefaultCellStyle = dataGridViewCellStyle10;
            this.dataGridViewTextBoxColumn2.HeaderText = "Device Name";
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            // 
            // dataGridViewTextBoxColumn3
            // 
            this.dataGridViewTextBoxColumn3.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle11.ForeColor = System.Drawing.Color.Black;
            this.dataGridViewTextBoxColumn3.DefaultCellStyle = dataGridViewCellStyle11;
            this.dataGridViewTextBoxColumn3.HeaderText = "Event Type";
            this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
            this.dataGridViewTextBoxColumn3.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewTextBoxColumn3.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // dataGridViewComboBoxColumn1
            // 
            this.dataGridViewComboBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle12.ForeColor = System.Drawing.Color.Black;
            this.dataGridViewComboBoxColumn1.DefaultCellStyle = dataGridViewCellStyle12;
            this.dataGridViewComboBoxColumn1.FillWeight = 40F;
            this.dataGridViewComboBoxColumn1.HeaderText = "Severity";
            this.dataGridViewComboBoxColumn1.Items.AddRange(new object[] {
            "Critical",
            "High",
            "Medium",
            "Low",
            "Info"});
            this.dataGridViewComboBoxColumn1.Name = "dataGridViewComboBoxColumn1";
            // 
            // dataGridViewCheckBoxColumn1
            // 
            this.dataGridViewCheckBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle13.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle13.ForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle13.NullValue = false;
            this.dataGridViewCheckBoxColumn1.DefaultCellStyle = dataGridViewCellStyle13;
            this.dataGridViewCheckBoxColumn1.FillWeight = 60F;
            this.dataGridViewCheckBoxColumn1.HeaderText = "ACK Needed";
            this.dataGridViewCheckBoxColumn1.Name = "dataGridViewCheckBoxColumn1";
            // 
            // dataGridViewCheckBoxColumn2
            // 
            this.dataGridViewCheckBoxColumn2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle14.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle14.ForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle14.NullValue = false;
            this.dataGridViewCheckBoxColumn2.DefaultCellStyle = dataGridViewCellStyle14;
            this.dataGridViewCheckBoxColumn2.FillWeight = 45F;
            this.dataGridViewCheckBoxColumn2.HeaderText = "Enabled";
            this.dataGridViewCheckBoxColumn2.Name = "dataGridViewCheckBoxColumn2";
            // 
            // buttonCUnAckAll
            // 
            this.buttonCUnAckAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCUnAckAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonCUnAckAll.ForeColor = System.Drawing.Color.Black;
            this.buttonCUnAckAll.Location = new System.Drawing.Point(578, 54);
            this.buttonCUnAckAll.Name = "buttonCUnAckAll";
            this.buttonCUnAckAll.Size = new System.Drawing.Size(75, 23);
            this.buttonCUnAckAll.TabIndex = 48;
            this.buttonCUnAckAll.Text = "Un-Ack All";
            this.buttonCUnAckAll.UseVisualStyleBackColor = true;
            this.buttonCUnAckAll.Click += new System.EventHandler(this.buttonCUnAckAll_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(3, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(788, 30);
            this.label1.TabIndex = 44;
            this.label1.Text = "The existing situation events below are pre-defined by the EvraBex Server. " +
    "\r\nThey are used internally for logging and server notification purposes but the u" +
    "ser can overwrite the names of the events and associate them to an EventType valu" +
    "e.";
            // 
            // buttonCAckAll
            // 
            this.buttonCAckAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCAckAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonCAckAll.ForeColor = System.Drawing.Color.Black;
            this.buttonCAckAll.Location = new System.Drawing.Point(497, 54);
            this.buttonCAckAll.Name = "buttonCAckAll";
            this.buttonCAckAll.Size = new System.Drawing.Size(75, 23);
            this.buttonCAckAll.TabIndex = 47;
            this.buttonCAckAll.Text = "Ack All";
            this.buttonCAckAll.UseVisualStyleBackColor = true;
            this.buttonCAckAll.Click += new System.EventHandler(this.buttonCAckAll_Click);
            // 
            // labelSubHeading
            // 
            this.labelSubHeading.AutoSize = true;
            this.labelSubHeading.Location = new System.Drawing.Point(3, 0);
            this.labelSubHeading.Name = "labelSubHeading";
            this.labelSubHeading.Size = new System.Drawing.Size(202, 16);
            this.labelSubHeading.TabIndex = 43;
            this.labelSubHeading.Text = "Sub JCI P2000 Event Types for []";
            // 
            // buttonCDisableAll
            // 
            this.buttonCDisableAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCDisableAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonCDisableAll.ForeColor = System.Drawing.Color.Black;
            this.buttonCDisableAll.Location = new System.Drawing.Point(763, 53);
            this.buttonCDisableAll.Name = "buttonCDisableAll";
            this.buttonCDisableAll.Size = new System.Drawing.Size(75, 23);
            this.buttonCDisableAll.TabIndex = 46;
            this.buttonCDisableAll.Text = "Disable All";
            this.buttonCDisableAll.UseVisualStyleBackColor = true;
            this.buttonCDisableAll.Click += new System.EventHandler(this.buttonCDisableAll_Click);
            // 
            // buttonCEnableAll
            // 
            this.buttonCEnableAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCEnableAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonCEnableAll.ForeColor = System.Drawing.Color.Black;
            this.buttonCEnableAll.Location = new System.Drawing.Point(682, 53);
            this.buttonCEnableAll.Name = "buttonCEnableAll";
            this.buttonCEnableAll.Size = new System.Drawing.Size(75, 23);
            this.buttonCEnableAll.TabIndex = 45;
            this.buttonCEnableAll.Text = "Enable All";
            this.buttonCEnableAll.UseVisualStyleBackColor = true;
            this.buttonCEnableAll.Click += new System.EventHandler(this.buttonCEnableAll_Click);
            // 
            // bt_Save
            // 
            this.bt_Save.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.bt_Save.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bt_Save.ForeColor = System.Drawing.Color.Black;
            this.bt_Save.Location = new System.Drawing.Point(649, 579);
            this.bt_Save.Name = "bt_Save";
            this.bt_Save.Size = new System.Drawing.Size(98, 23);
            this.bt_Save.TabIndex = 33;
            this.bt_Save.Text = "Save";
            this.bt_Save.UseVisualStyleBackColor = true;
            this.bt_Save.Click += new System.EventHandler(this.bt_Save_Click);
            // 
            // bt_Cancel
            // 
            this.bt_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.bt_Cancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bt_Cancel.ForeColor = System.Drawing.Color.Black;
            this.bt_Cancel.Location = new System.Drawing.Point(753, 579);
            this.bt_Cancel.Name = "bt_Cancel";
            this.bt_Cancel.Size = new System.Drawing.Size(98, 23);
            this.bt_Cancel.TabIndex = 32;
            this.bt_Cancel.Text = "Cancel";
            this.bt_Cancel.UseVisualStyleBackColor = true;
            this.bt_Cancel.Click += new System.EventHandler(this.bt_Cancel_Click);
            // 
            // situationManagement
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(34)))), ((int)(((byte)(34)))));
            this.ClientSize = new System.Drawing.Size(883, 632);
            this.Controls.Add(this.groupBoxPelcoConn);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "situationManagement";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Situations Management";
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewMain)).EndInit();
            this.groupBoxPelcoConn.ResumeLayout(false);
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout(false);
            this.panelSubTypes.ResumeLayout(false);
            this.panelSubTypes.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewSub)).EndInit();
            this.ResumeLayout(false);

		}

		#endregion
		private System.Windows.Forms.DataGridView dataGridViewMain;

        private System.Windows.Forms.GroupBox groupBoxPelcoConn;
        private System.Windows.Forms.Button bt_Save;
        private System.Windows.Forms.Button bt_Cancel;
        private System.Windows.Forms.Panel panelSubTypes;
        private System.Windows.Forms.DataGridView dataGridViewSub;
        private System.Windows.Forms.Button buttonCUnAckAll;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonCAckAll;
        private System.Windows.Forms.Label labelSubHeading;
        private System.Windows.Forms.Button buttonCDisableAll;
        private System.Windows.Forms.Button buttonCEnableAll;
        private System.Windows.Forms.Button buttonPUnackAll;
        private System.Windows.Forms.Button buttonParentAckAll;
        private System.Windows.Forms.Button buttonParentUnCheckAll;
        private System.Windows.Forms.Button buttonParentCheckAll;
        private System.Windows.Forms.SplitContainer splitContainer;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private System.Windows.Forms.DataGridViewComboBoxColumn dataGridViewTextBoxColumn3;
        private System.Windows.Forms.DataGridViewComboBoxColumn dataGridViewComboBoxColumn1;
        private System.Windows.Forms.DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn1;
        private System.Windows.Forms.DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn2;
        private System.Windows.Forms.DataGridViewTextBoxColumn SituationName;
        private System.Windows.Forms.DataGridViewTextBoxColumn DeviceName;
        private System.Windows.Forms.DataGridViewComboBoxColumn EventType;
        private System.Windows.Forms.DataGridViewComboBoxColumn Severity;
        private System.Windows.Forms.DataGridViewCheckBoxColumn ACKNeeded;
        private System.Windows.Forms.DataGridViewCheckBoxColumn SituationEnabled;
    }
}
