/*
 * A Windows Forms window for administering a SQL Server database, with tabs to attach or detach
 * it, back it up and restore it, run a script file, change its recovery model or shrink it, and
 * read server details. At startup the constructor may download a newer executable and restart,
 * then Load reconnects to the last saved server. PrepareSQLServerInfo connects through the shared
 * sqlServerUtility field, fills the database list and calls PrepareDatabaseInfo, which enables
 * each tab's buttons according to whether the typed database exists. Each action handler reads the
 * server and database from the two combo boxes and passes them to sqlServerUtility. Server lists,
 * file histories and window placement are kept in Settings.Default between runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

using evvoNo.Properties;

namespace evvoNo
{
	public class MainForm : Form
	{
		/// <summary>
		/// Download pages shown through downloadLinkLabel; PrepareSQLServerInfo picks one from the
		/// detected version, edition and product level and stores it in the link's Tag.
		/// </summary>
		private const string SQLServer2000LastSP =
			"http://www.microsoft.com/downloads/details.aspx?FamilyID=8e2dfc8d-c20e-4446-99a9-b7f0213f8bc5&DisplayLang=en";
		private const string SQLServerMSDE2000LastSP =
			"http://www.microsoft.com/downloads/details.aspx?familyid=413744D1-A0BC-479F-BAFA-E4B278EB9147&displaylang=en";
		private const string SQLServer2005LastSP =
			"http://www.microsoft.com/downloads/details.aspx?FamilyID=cb6c71ea-d649-47ff-9176-e7cac58fd4bc&DisplayLang=en";
		private const string SQLServer2005EELastSP =
			"http://www.microsoft.com/downloads/details.aspx?familyid=11350B1F-8F44-4DB6-B542-4A4B869C2FF1&displaylang=en";

		/// <summary>
		/// File names appended to Settings.Default.UpdateServerPath by CheckUpdate: the text file
		/// holding the newest version string, and the executable to download.
		/// </summary>
		private const string URLUpdateInfoFile = "updates.info";
		private const string URLUpdateProgramName = "evvoNo.exe";
		private const string URLUpdateProgramNameRU = "evvoNo.resources.dll";

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox databaseGroupBox;
		private System.Windows.Forms.Label logLabel;
		private System.Windows.Forms.Label timeoutLabel;
		private System.Windows.Forms.Label databaseLabel;
		private System.Windows.Forms.Label serverLabel;
		private System.Windows.Forms.TextBox timeoutTextBox;
		private System.Windows.Forms.ComboBox databaseComboBox;
		private System.Windows.Forms.ComboBox serverComboBox;
		private System.Windows.Forms.TabControl actionTabControl;
		private System.Windows.Forms.TabPage attachTabPage;
		private System.Windows.Forms.TabPage backupTabPage;
		private System.Windows.Forms.TabPage scriptTabPage;
		private System.Windows.Forms.TabPage settingsTabPage;
		private System.Windows.Forms.TabPage infoTabPage;
		private System.Windows.Forms.Label infoLabel;
		private System.Windows.Forms.Button btnAttachFillData;
		private System.Windows.Forms.Button btnAttachOpenLog;
		private System.Windows.Forms.Button btnAttachOpenData;
		private System.Windows.Forms.Button btnAttachDisconnect;
		private System.Windows.Forms.Button btnDetach;
		private System.Windows.Forms.Button btnAttach;
		private System.Windows.Forms.TextBox attachLogTextBox;
		private System.Windows.Forms.TextBox attachDataTextBox;
		private System.Windows.Forms.Label attachLogLabel;
		private System.Windows.Forms.Label attachDataLabel;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.ComboBox backupFileComboBox;
		private System.Windows.Forms.Button btnBackupOpenFile;
		private System.Windows.Forms.Label backupFileLabel;
		private System.Windows.Forms.Button btnBackupLog;
		private System.Windows.Forms.Button btnBackupRestoreLog;
		private System.Windows.Forms.Button btnBackupRestoreData;
		private System.Windows.Forms.Button btnBackupData;
		private System.Windows.Forms.Button btnBackupDisconnect;
		private System.Windows.Forms.ComboBox recoveryComboBox;
		private System.Windows.Forms.Label recoveryLabel;
		private System.Windows.Forms.Button btnShrink;
		private System.Windows.Forms.Button btnRunScript;
		private System.Windows.Forms.ComboBox scriptComboBox;
		private System.Windows.Forms.Button btnScriptOpen;
		private System.Windows.Forms.Label scriptLabel;
		private System.Windows.Forms.LinkLabel downloadLinkLabel;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label companyLabel;
		private System.Windows.Forms.LinkLabel mailLinkLabel;
		private System.Windows.Forms.LinkLabel companyLinkLabel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.LinkLabel linkLabel2;
		private System.Windows.Forms.LinkLabel linkLabel1;

		/// <summary>
		/// Shared connection helper used by every handler; PrepareSQLServerInfo creates it on the
		/// first connection attempt and later only retargets it with ChangeSQLServer.
		/// </summary>
		private SQLServerUtility sqlServerUtility;
		/// <summary>
		/// Last server name passed to PrepareSQLServerInfo; the server list puts it back when the
		/// browse dialog is cancelled.
		/// </summary>
		private string sqlServerName;

		/// <summary>
		/// Disposes the component container, which owns the tooltip, then lets the base form
		/// release its controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{

			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds every control, places the tab pages inside the group box, applies the localized
		/// texts and layout from the form's resources, and wires the event handlers. Layout is
		/// suspended for the whole build and resumed at the end, so no control is laid out before
		/// all its children are added.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.databaseGroupBox = new System.Windows.Forms.GroupBox();
			this.actionTabControl = new System.Windows.Forms.TabControl();
			this.attachTabPage = new System.Windows.Forms.TabPage();
			this.btnAttachFillData = new System.Windows.Forms.Button();
			this.btnAttachOpenLog = new System.Windows.Forms.Button();
			this.btnAttachOpenData = new System.Windows.Forms.Button();
			this.btnAttachDisconnect = new System.Windows.Forms.Button();
			this.btnDetach = new System.Windows.Forms.Button();
			this.btnAttach = new System.Windows.Forms.Button();
			this.attachLogTextBox = new System.Windows.Forms.TextBox();
			this.attachDataTextBox = new System.Windows.Forms.TextBox();
			this.attachLogLabel = new System.Windows.Forms.Label();
			this.attachDataLabel = new System.Windows.Forms.Label();
			this.backupTabPage = new System.Windows.Forms.TabPage();
			this.btnBackupDisconnect = new System.Windows.Forms.Button();
			this.btnBackupLog = new System.Windows.Forms.Button();
			this.btnBackupRestoreLog = new System.Windows.Forms.Button();
			this.btnBackupRestoreData = new System.Windows.Forms.Button();
			this.btnBackupData = new System.Windows.Forms.Button();
			this.backupFileComboBox = new System.Windows.Forms.ComboBox();
			this.btnBackupOpenFile = new System.Windows.Forms.Button();
			this.backupFileLabel = new System.Windows.Forms.Label();
			this.scriptTabPage = new System.Windows.Forms.TabPage();
			this.btnRunScript = new System.Windows.Forms.Button();
			this.scriptComboBox = new System.Windows.Forms.ComboBox();
			this.btnScriptOpen = new System.Windows.Forms.Button();
			this.scriptLabel = new System.Windows.Forms.Label();
			this.settingsTabPage = new System.Windows.Forms.TabPage();
			this.btnShrink = new System.Windows.Forms.Button();
			this.recoveryComboBox = new System.Windows.Forms.ComboBox();
			this.recoveryLabel = new System.Windows.Forms.Label();
			this.infoTabPage = new System.Windows.Forms.TabPage();
			this.downloadLinkLabel = new System.Windows.Forms.LinkLabel();
			this.infoLabel = new System.Windows.Forms.Label();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.linkLabel2 = new System.Windows.Forms.LinkLabel();
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			this.label1 = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.companyLabel = new System.Windows.Forms.Label();
			this.mailLinkLabel = new System.Windows.Forms.LinkLabel();
			this.companyLinkLabel = new System.Windows.Forms.LinkLabel();
			this.timeoutTextBox = new System.Windows.Forms.TextBox();
			this.databaseComboBox = new System.Windows.Forms.ComboBox();
			this.serverComboBox = new System.Windows.Forms.ComboBox();
			this.logLabel = new System.Windows.Forms.Label();
			this.timeoutLabel = new System.Windows.Forms.Label();
			this.databaseLabel = new System.Windows.Forms.Label();
			this.serverLabel = new System.Windows.Forms.Label();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.databaseGroupBox.SuspendLayout();
			this.actionTabControl.SuspendLayout();
			this.attachTabPage.SuspendLayout();
			this.backupTabPage.SuspendLayout();
			this.scriptTabPage.SuspendLayout();
			this.settingsTabPage.SuspendLayout();
			this.infoTabPage.SuspendLayout();
			this.tabPage1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// databaseGroupBox
			// 
			this.databaseGroupBox.Controls.Add(this.actionTabControl);
			this.databaseGroupBox.Controls.Add(this.timeoutTextBox);
			this.databaseGroupBox.Controls.Add(this.databaseComboBox);
			this.databaseGroupBox.Controls.Add(this.serverComboBox);
			this.databaseGroupBox.Controls.Add(this.logLabel);
			this.databaseGroupBox.Controls.Add(this.timeoutLabel);
			this.databaseGroupBox.Controls.Add(this.databaseLabel);
			this.databaseGroupBox.Controls.Add(this.serverLabel);
			resources.ApplyResources(this.databaseGroupBox, "databaseGroupBox");
			this.databaseGroupBox.Name = "databaseGroupBox";
			this.databaseGroupBox.TabStop = false;
			// 
			// actionTabControl
			// 
			this.actionTabControl.Controls.Add(this.attachTabPage);
			this.actionTabControl.Controls.Add(this.backupTabPage);
			this.actionTabControl.Controls.Add(this.scriptTabPage);
			this.actionTabControl.Controls.Add(this.settingsTabPage);
			this.actionTabControl.Controls.Add(this.infoTabPage);
			this.actionTabControl.Controls.Add(this.tabPage1);
			resources.ApplyResources(this.actionTabControl, "actionTabControl");
			this.actionTabControl.Name = "actionTabControl";
			this.actionTabControl.SelectedIndex = 0;
			// 
			// attachTabPage
			// 
			this.attachTabPage.Controls.Add(this.btnAttachFillData);
			this.attachTabPage.Controls.Add(this.btnAttachOpenLog);
			this.attachTabPage.Controls.Add(this.btnAttachOpenData);
			this.attachTabPage.Controls.Add(this.btnAttachDisconnect);
			this.attachTabPage.Controls.Add(this.btnDetach);
			this.attachTabPage.Controls.Add(this.btnAttach);
			this.attachTabPage.Controls.Add(this.attachLogTextBox);
			this.attachTabPage.Controls.Add(this.attachDataTextBox);
			this.attachTabPage.Controls.Add(this.attachLogLabel);
			this.attachTabPage.Controls.Add(this.attachDataLabel);
			resources.ApplyResources(this.attachTabPage, "attachTabPage");
			this.attachTabPage.Name = "attachTabPage";
			this.attachTabPage.UseVisualStyleBackColor = true;
			// 
			// btnAttachFillData
			// 
			this.btnAttachFillData.Image = global::evvoNo.Properties.Resources.DataContainer_MoveNextHS;
			resources.ApplyResources(this.btnAttachFillData, "btnAttachFillData");
			this.btnAttachFillData.Name = "btnAttachFillData";
			this.toolTip.SetToolTip(this.btnAttachFillData, resources.GetString("btnAttachFillData.ToolTip"));
			this.btnAttachFillData.UseVisualStyleBackColor = true;
			this.btnAttachFillData.Click += new System.EventHandler(this.btnAttachFillData_Click);
			// 
			// btnAttachOpenLog
			// 
			resources.ApplyResources(this.btnAttachOpenLog, "btnAttachOpenLog");
			this.btnAttachOpenLog.Image = global::evvoNo.Properties.Resources.openHS;
			this.btnAttachOpenLog.Name = "btnAttachOpenLog";
			this.toolTip.SetToolTip(this.btnAttachOpenLog, resources.GetString("btnAttachOpenLog.ToolTip"));
			this.btnAttachOpenLog.UseVisualStyleBackColor = true;
			this.btnAttachOpenLog.Click += new System.EventHandler(this.btnAttachOpenLog_Click);
			// 
			// btnAttachOpenData
			// 
			resources.ApplyResources(this.btnAttachOpenData, "btnAttachOpenData");
			this.btnAttachOpenData.Image = global::evvoNo.Properties.Resources.openHS;
			this.btnAttachOpenData.Name = "btnAttachOpenData";
			this.toolTip.SetToolTip(this.btnAttachOpenData, resources.GetString("btnAttachOpenData.ToolTip"));
			this.btnAttachOpenData.UseVisualStyleBackColor = true;
			this.btnAttachOpenData.Click += new System.EventHandler(this.btnAttachOpenData_Click);
			// 
			// btnAttachDisconnect
			// 
			resources.ApplyResources(this.btnAttachDisconnect, "btnAttachDisconnect");
			this.btnAttachDisconnect.Name = "btnAttachDisconnect";
			this.toolTip.SetToolTip(this.btnAttachDisconnect, resources.GetString("btnAttachDisconnect.ToolTip"));
			this.btnAttachDisconnect.UseVisualStyleBackColor = true;
			this.btnAttachDisconnect.Click += new System.EventHandler(this.btnAttachDisconnect_Click);
			// 
			// btnDetach
			// 
			resources.ApplyResources(this.btnDetach, "btnDetach");
			this.btnDetach.Name = "btnDetach";
			this.btnDetach.UseVisualStyleBackColor = true;
			this.btnDetach.Click += new System.EventHandler(this.btnDetach_Click);
			// 
			// btnAttach
			// 
			resources.ApplyResources(this.btnAttach, "btnAttach");
			this.btnAttach.Name = "btnAttach";
			this.btnAttach.UseVisualStyleBackColor = true;
			this.btnAttach.Click += new System.EventHandler(this.btnAttach_Click);
			// 
			// attachLogTextBox
			// 
			this.attachLogTextBox.AllowDrop = true;
			resources.ApplyResources(this.attachLogTextBox, "attachLogTextBox");
			this.attachLogTextBox.Name = "attachLogTextBox";
			this.attachLogTextBox.DragDrop += new System.Windows.Forms.DragEventHandler(this.attachLogTextBox_DragDrop);
			this.attachLogTextBox.DragEnter += new System.Windows.Forms.DragEventHandler(this.fileTextBox_DragEnter);
			// 
			// attachDataTextBox
			// 
			this.attachDataTextBox.AllowDrop = true;
			resources.ApplyResources(this.attachDataTextBox, "attachDataTextBox");
			this.attachDataTextBox.Name = "attachDataTextBox";
			this.attachDataTextBox.DragDrop += new System.Windows.Forms.DragEventHandler(this.attachDataTextBox_DragDrop);
			this.attachDataTextBox.DragEnter += new System.Windows.Forms.DragEventHandler(this.fileTextBox_DragEnter);
			// 
			// attachLogLabel
			// 
			resources.ApplyResources(this.attachLogLabel, "attachLogLabel");
			this.attachLogLabel.Name = "attachLogLabel";
			// 
			// attachDataLabel
			// 
			resources.ApplyResources(this.attachDataLabel, "attachDataLabel");
			this.attachDataLabel.Name = "attachDataLabel";
			// 
			// backupTabPage
			// 
			this.backupTabPage.Controls.Add(this.btnBackupDisconnect);
			this.backupTabPage.Controls.Add(this.btnBackupLog);
			this.backupTabPage.Controls.Add(this.btnBackupRestoreLog);
			this.backupTabPage.Controls.Add(this.btnBackupRestoreData);
			this.backupTabPage.Controls.Add(this.btnBackupData);
			this.backupTabPage.Controls.Add(this.backupFileComboBox);
			this.backupTabPage.Controls.Add(this.btnBackupOpenFile);
			this.backupTabPage.Controls.Add(this.backupFileLabel);
			resources.ApplyResources(this.backupTabPage, "backupTabPage");
			this.backupTabPage.Name = "backupTabPage";
			this.backupTabPage.UseVisualStyleBackColor = true;
			// 
			// btnBackupDisconnect
			// 
			resources.ApplyResources(this.btnBackupDisconnect, "btnBackupDisconnect");
			this.btnBackupDisconnect.Name = "btnBackupDisconnect";
			this.toolTip.SetToolTip(this.btnBackupDisconnect, resources.GetString("btnBackupDisconnect.ToolTip"));
			this.btnBackupDisconnect.UseVisualStyleBackColor = true;
			this.btnBackupDisconnect.Click += new System.EventHandler(this.btnBackupDisconnect_Click);
			// 
			// btnBackupLog
			// 
			resources.ApplyResources(this.btnBackupLog, "btnBackupLog");
			this.btnBackupLog.Name = "btnBackupLog";
			this.btnBackupLog.UseVisualStyleBackColor = true;
			this.btnBackupLog.Click += new System.EventHandler(this.btnBackupLog_Click);
			// 
			// btnBackupRestoreLog
			// 
			resources.ApplyResources(this.btnBackupRestoreLog, "btnBackupRestoreLog");
			this.btnBackupRestoreLog.Name = "btnBackupRestoreLog";
			this.btnBackupRestoreLog.UseVisualStyleBackColor = true;
			this.btnBackupRestoreLog.Click += new System.EventHandler(this.btnBackupRestoreLog_Click);
			// 
			// btnBackupRestoreData
			// 
			resources.ApplyResources(this.btnBackupRestoreData, "btnBackupRestoreData");
			this.btnBackupRestoreData.Name = "btnBackupRestoreData";
			this.btnBackupRestoreData.UseVisualStyleBackColor = true;
			this.btnBackupRestoreData.Click += new System.EventHandler(this.btnBackupRestoreData_Click);
			// 
			// btnBackupData
			// 
			resources.ApplyResources(this.btnBackupData, "btnBackupData");
			this.btnBackupData.Name = "btnBackupData";
			this.btnBackupData.UseVisualStyleBackColor = true;
			this.btnBackupData.Click += new System.EventHandler(this.btnBackupData_Click);
			// 
			// backupFileComboBox
			// 
			this.backupFileComboBox.AllowDrop = true;
			resources.ApplyResources(this.backupFileComboBox, "backupFileComboBox");
			this.backupFileComboBox.FormattingEnabled = true;
			this.backupFileComboBox.Name = "backupFileComboBox";
			this.backupFileComboBox.DragEnter += new System.Windows.Forms.DragEventHandler(this.fileTextBox_DragEnter);
			this.backupFileComboBox.DragDrop += new System.Windows.Forms.DragEventHandler(this.backupFileComboBox_DragDrop);
			// 
			// btnBackupOpenFile
			// 
			resources.ApplyResources(this.btnBackupOpenFile, "btnBackupOpenFile");
			this.btnBackupOpenFile.Image = global::evvoNo.Properties.Resources.openHS;
			this.btnBackupOpenFile.Name = "btnBackupOpenFile";
			this.toolTip.SetToolTip(this.btnBackupOpenFile, resources.GetString("btnBackupOpenFile.ToolTip"));
			this.btnBackupOpenFile.UseVisualStyleBackColor = true;
			this.btnBackupOpenFile.Click += new System.EventHandler(this.btnBackupOpenFile_Click);
			// 
			// backupFileLabel
			// 
			resources.ApplyResources(this.backupFileLabel, "backupFileLabel");
			this.backupFileLabel.Name = "backupFileLabel";
			// 
			// scriptTabPage
			// 
			this.scriptTabPage.Controls.Add(this.btnRunScript);
			this.scriptTabPage.Controls.Add(this.scriptComboBox);
			this.scriptTabPage.Controls.Add(this.btnScriptOpen);
			this.scriptTabPage.Controls.Add(this.scriptLabel);
			resources.ApplyResources(this.scriptTabPage, "scriptTabPage");
			this.scriptTabPage.Name = "scriptTabPage";
			this.scriptTabPage.UseVisualStyleBackColor = true;
			// 
			// btnRunScript
			// 
			resources.ApplyResources(this.btnRunScript, "btnRunScript");
			this.btnRunScript.Name = "btnRunScript";
			this.btnRunScript.UseVisualStyleBackColor = true;
			this.btnRunScript.Click += new System.EventHandler(this.btnRunScript_Click);
			// 
			// scriptComboBox
			// 
			this.scriptComboBox.AllowDrop = true;
			resources.ApplyResources(this.scriptComboBox, "scriptComboBox");
			this.scriptComboBox.FormattingEnabled = true;
			this.scriptComboBox.Name = "scriptComboBox";
			this.scriptComboBox.DragEnter += new System.Windows.Forms.DragEventHandler(this.fileTextBox_DragEnter);
			this.scriptComboBox.DragDrop += new System.Windows.Forms.DragEventHandler(this.scriptComboBox_DragDrop);
			// 
			// btnScriptOpen
			// 
			resources.ApplyResources(this.btnScriptOpen, "btnScriptOpen");
			this.btnScriptOpen.Image = global::evvoNo.Properties.Resources.openHS;
			this.btnScriptOpen.Name = "btnScriptOpen";
			this.toolTip.SetToolTip(this.btnScriptOpen, resources.GetString("btnScriptOpen.ToolTip"));
			this.btnScriptOpen.UseVisualStyleBackColor = true;
			this.btnScriptOpen.Click += new System.EventHandler(this.btnScriptOpen_Click);
			// 
			// scriptLabel
			// 
			resources.ApplyResources(this.scriptLabel, "scriptLabel");
			this.scriptLabel.Name = "scriptLabel";
			// 
			// settingsTabPage
			// 
			this.settingsTabPage.Controls.Add(this.btnShrink);
			this.settingsTabPage.Controls.Add(this.recoveryComboBox);
			this.settingsTabPage.Controls.Add(this.recoveryLabel);
			resources.ApplyResources(this.settingsTabPage, "settingsTabPage");
			this.settingsTabPage.Name = "settingsTabPage";
			this.settingsTabPage.UseVisualStyleBackColor = true;
			// 
			// btnShrink
			// 
			resources.ApplyResources(this.btnShrink, "btnShrink");
			this.btnShrink.Name = "btnShrink";
			this.btnShrink.UseVisualStyleBackColor = true;
			this.btnShrink.Click += new System.EventHandler(this.btnShrink_Click);
			// 
			// recoveryComboBox
			// 
			this.recoveryComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.recoveryComboBox, "recoveryComboBox");
			this.recoveryComboBox.FormattingEnabled = true;
			this.recoveryComboBox.Items.AddRange(new object[] {
            resources.GetString("recoveryComboBox.Items"),
            resources.GetString("recoveryComboBox.Items1"),
            resources.GetString("recoveryComboBox.Items2")});
			this.recoveryComboBox.Name = "recoveryComboBox";
			// 
			// recoveryLabel
			// 
			resources.ApplyResources(this.recoveryLabel, "recoveryLabel");
			this.recoveryLabel.Name = "recoveryLabel";
			// 
			// infoTabPage
			// 
			this.infoTabPage.Controls.Add(this.downloadLinkLabel);
			this.infoTabPage.Controls.Add(this.infoLabel);
			resources.ApplyResources(this.infoTabPage, "infoTabPage");
			this.infoTabPage.Name = "infoTabPage";
			this.infoTabPage.UseVisualStyleBackColor = true;
			// 
			// downloadLinkLabel
			// 
			resources.ApplyResources(this.downloadLinkLabel, "downloadLinkLabel");
			this.downloadLinkLabel.Name = "downloadLinkLabel";
			this.downloadLinkLabel.TabStop = true;
			this.downloadLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.downloadLinkLabel_LinkClicked);
			// 
			// infoLabel
			// 
			resources.ApplyResources(this.infoLabel, "infoLabel");
			this.infoLabel.Name = "infoLabel";
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.linkLabel2);
			this.tabPage1.Controls.Add(this.linkLabel1);
			this.tabPage1.Controls.Add(this.label1);
			this.tabPage1.Controls.Add(this.pictureBox1);
			this.tabPage1.Controls.Add(this.companyLabel);
			this.tabPage1.Controls.Add(this.mailLinkLabel);
			this.tabPage1.Controls.Add(this.companyLinkLabel);
			resources.ApplyResources(this.tabPage1, "tabPage1");
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.UseVisualStyleBackColor = true;
			// 
			// linkLabel2
			// 
			resources.ApplyResources(this.linkLabel2, "linkLabel2");
			this.linkLabel2.Name = "linkLabel2";
			this.linkLabel2.TabStop = true;
			this.linkLabel2.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel2_LinkClicked);
			// 
			// linkLabel1
			// 
			resources.ApplyResources(this.linkLabel1, "linkLabel1");
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.TabStop = true;
			this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// pictureBox1
			// 
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			// 
			// companyLabel
			// 
			resources.ApplyResources(this.companyLabel, "companyLabel");
			this.companyLabel.Name = "companyLabel";
			// 
			// mailLinkLabel
			// 
			resources.ApplyResources(this.mailLinkLabel, "mailLinkLabel");
			this.mailLinkLabel.Name = "mailLinkLabel";
			this.mailLinkLabel.TabStop = true;
			this.mailLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mailLinkLabel_LinkClicked);
			// 
			// companyLinkLabel
			// 
			resources.ApplyResources(this.companyLinkLabel, "companyLinkLabel");
			this.companyLinkLabel.Name = "companyLinkLabel";
			this.companyLinkLabel.TabStop = true;
			this.companyLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.companyLinkLabel_LinkClicked);
			// 
			// timeoutTextBox
			// 
			resources.ApplyResources(this.timeoutTextBox, "timeoutTextBox");
			this.timeoutTextBox.Name = "timeoutTextBox";
			// 
			// databaseComboBox
			// 
			resources.ApplyResources(this.databaseComboBox, "databaseComboBox");
			this.databaseComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.databaseComboBox.FormattingEnabled = true;
			this.databaseComboBox.Name = "databaseComboBox";
			this.databaseComboBox.Leave += new System.EventHandler(this.databaseComboBox_Leave);
			this.databaseComboBox.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.databaseComboBox_DrawItem);
			this.databaseComboBox.SelectedIndexChanged += new System.EventHandler(this.databaseComboBox_SelectedIndexChanged);
			this.databaseComboBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.databaseComboBox_KeyPress);
			// 
			// serverComboBox
			// 
			resources.ApplyResources(this.serverComboBox, "serverComboBox");
			this.serverComboBox.FormattingEnabled = true;
			this.serverComboBox.Name = "serverComboBox";
			this.serverComboBox.Leave += new System.EventHandler(this.serverComboBox_Leave);
			this.serverComboBox.SelectedIndexChanged += new System.EventHandler(this.serverComboBox_SelectedIndexChanged);
			this.serverComboBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.serverComboBox_KeyPress);
			// 
			// logLabel
			// 
			resources.ApplyResources(this.logLabel, "logLabel");
			this.logLabel.Name = "logLabel";
			// 
			// timeoutLabel
			// 
			resources.ApplyResources(this.timeoutLabel, "timeoutLabel");
			this.timeoutLabel.Name = "timeoutLabel";
			// 
			// databaseLabel
			// 
			resources.ApplyResources(this.databaseLabel, "databaseLabel");
			this.databaseLabel.Name = "databaseLabel";
			// 
			// serverLabel
			// 
			resources.ApplyResources(this.serverLabel, "serverLabel");
			this.serverLabel.Name = "serverLabel";
			// 
			// MainForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.databaseGroupBox);
			this.HelpButton = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MainForm";
			this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.MainForm_HelpButtonClicked);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.databaseGroupBox.ResumeLayout(false);
			this.databaseGroupBox.PerformLayout();
			this.actionTabControl.ResumeLayout(false);
			this.attachTabPage.ResumeLayout(false);
			this.attachTabPage.PerformLayout();
			this.backupTabPage.ResumeLayout(false);
			this.scriptTabPage.ResumeLayout(false);
			this.settingsTabPage.ResumeLayout(false);
			this.infoTabPage.ResumeLayout(false);
			this.infoTabPage.PerformLayout();
			this.tabPage1.ResumeLayout(false);
			this.tabPage1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Returns true only when a newer executable was downloaded and swapped in, so the
		/// constructor knows to restart. Any failure, including a declined prompt or an unreachable
		/// server, ends in the outer catch and returns false, so the program carries on as the
		/// installed version.
		/// </summary>
		private bool CheckUpdate()
		{
			try
			{
				// take update info
				var URLRequest = WebRequest.Create(String.Format("{0}{1}", Settings.Default.UpdateServerPath, URLUpdateInfoFile));
				// Ten-second limit on fetching the version file, so an unreachable update server
				// delays startup for ten seconds at most.
				URLRequest.Timeout = 10000;
				var URLResponse = URLRequest.GetResponse();
				String versionString;
				using (var copyStream = URLResponse.GetResponseStream())
				{
					var URLReader = new StreamReader(copyStream, Encoding.Default);
					versionString = URLReader.ReadToEnd().Trim();
				}
					
				// if new version is awailable then ask user to download it
				if (CompareAssemblyVersion(versionString, Assembly.GetExecutingAssembly().GetName().Version.ToString()) &&
					Program.ShowWarning("New version available. Do you want to download and install program update?"))
				{
					// The download goes to "<exe>.new" first, so a broken transfer never touches
					// the running executable.
					string newFile = String.Format("{0}.new", Application.ExecutablePath);
					string URLAssemblyName = String.Format("{0}{1}", Settings.Default.UpdateServerPath,
									URLUpdateProgramName);
					
					URLRequest = WebRequest.Create(URLAssemblyName);
					URLResponse = URLRequest.GetResponse();
					using (var copyStream = URLResponse.GetResponseStream())
					{
						using (var newFileStream = File.Create(newFile))
						{
							copyStream.CopyTo(newFileStream);
						}
						// Swap order: remove any older .bak, rename the running executable to
						// .bak, then move the new file into its place. Windows permits renaming a
						// running executable but not overwriting it, which is why the rename comes
						// first.
						string OldFileName = String.Format("{0}.bak", Application.ExecutablePath);
						if (File.Exists(OldFileName)) File.Delete(OldFileName);
						File.Move(Application.ExecutablePath, OldFileName);
						try
						{
							File.Move(newFile, Application.ExecutablePath);
						}
						catch
						{
							// Puts the running program back, so its file is not left missing.
							File.Move(OldFileName, Application.ExecutablePath);
							// Rethrowing sends control to the outer catch, so the method returns
							// false and no restart happens.
							throw;
						}
					}
					
					// Reached only after the swap succeeded; the caller restarts into the new
					// file.
					return true;
				}
					
				return false;
			}
			catch { return false; }
		}

		private bool CompareAssemblyVersion(string version1, string version2)
		{
			char[] delimiter = { '.' };
			string[] parsedVersion1 = version1.Split(delimiter);
			string[] parsedVersion2 = version2.Split(delimiter);
			int p1, p2;
					
			// Only as many components as the shorter string has are compared.
			for (int p = 0; p < Math.Min(parsedVersion1.Length, parsedVersion2.Length); p++)
			{
				if (Int32.TryParse(parsedVersion1[p], out p1) && Int32.TryParse(parsedVersion2[p], out p2) &&
					p1 != p2)
					return (p1 > p2);
			}
					
			return false;
		}

		/// <summary>
		///  Create and initialize MainForm object.
		/// </summary>
		public MainForm()
		{
			// Controls must exist before CheckUpdate, because the update prompt and the placement
			// code below both depend on the form.
			InitializeComponent();
			
			// Check for program update
			if (CheckUpdate())
			{
				// Restart launches a fresh process, which now runs the swapped-in file. Exit stops
				// this instance at once, before the form is shown.
				Application.Restart();
				Environment.Exit(0);
			}

			// Resoting size/position of main windows.
			try
			{
				// An empty saved position, such as on a first run, keeps the design-time location.
				// A settings read failure is ignored by the empty catch.
				Point location = Settings.Default.MainFormPosition;
				if (!location.IsEmpty)
				{
					Left = location.X;
					Top = location.Y;
				}

				Size windowsSize = Settings.Default.MainFormSize;
				if (!windowsSize.IsEmpty)
				{
					// Only the saved width is applied; the height stays at its design-time value.
					Width = windowsSize.Width;
				}
			}
			catch { }

			// Setting up inisial value for properties.
			sqlServerName = "";
		}

		/// <summary>
		/// Persists placement, the server list as it is bound to the combo box, and the server name
		/// last shown. The next run's MainForm_Load reads these back.
		/// </summary>
		private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Save configuration
			Settings.Default.MainFormPosition = new Point(Left, Top);
			Settings.Default.MainFormSize = new Size(Width, Height);
			Settings.Default.SQLServersList = (StringCollection)serverComboBox.DataSource;
			Settings.Default.LastConnectedSQLServer = serverComboBox.Text;
			Settings.Default.Save();
		}

		/// <summary>
		/// Sets the title, seeds the server list from settings, then tries to connect to the last
		/// server so the database list is ready when the window opens.
		/// </summary>
		private void MainForm_Load(object sender, EventArgs e)
		{

			Version version = Assembly.GetExecutingAssembly().GetName().Version; 
			// Title text is built from the assembly's major and minor numbers plus
			// CheckCommandLineMode.AppVersion. For version 3.1 it starts "evvoNo 3.1".
			label1.Text = String.Format("evvoNo {0}.{1} {2}", version.Major.ToString(), version.Minor.ToString(), CheckCommandLineMode.AppVersion);
			// A negative DaysLeft means no evaluation countdown is shown in the caption.
			if (CheckCommandLineMode.DaysLeft >= 0)
				Text = label1.Text + String.Format(" ({0} days left to evaluate) - MS SQL Server Utility", CheckCommandLineMode.DaysLeft);
			else
				Text = label1.Text + " - MS SQL Server Utility";

			// Prepare server name drop down
			Show();
			// The handler is unhooked so that assigning DataSource and SelectedIndex below does
			// not start a connection attempt before the autoconnect step.
			serverComboBox.SelectedIndexChanged -= new System.EventHandler(this.serverComboBox_SelectedIndexChanged);
			StringCollection SQLServersList = Settings.Default.SQLServersList;
			// First run: the list holds an empty placeholder plus the browse entry. The browse
			// entry must stay last, because serverComboBox_SelectedIndexChanged treats the last
			// index as the browse command.
			if (SQLServersList == null || SQLServersList.Count == 0)
			{
				SQLServersList = new StringCollection();
				SQLServersList.Add("");
				SQLServersList.Add("<Browse for more...>");
			}
			serverComboBox.DataSource = SQLServersList;

			string connectedServer = Settings.Default.LastConnectedSQLServer;
			if (connectedServer != null && connectedServer != "")
			{
				// An unknown saved server is inserted at the front, replacing the empty
				// placeholder, so the browse entry keeps its place at the end.
				if (!SQLServersList.Contains(connectedServer))
				{
					if (SQLServersList.Contains("")) SQLServersList.Remove("");
					SQLServersList.Insert(0, connectedServer);
				}
				serverComboBox.SelectedIndex = SQLServersList.IndexOf(connectedServer);
			}
			serverComboBox.SelectedIndexChanged += new System.EventHandler(this.serverComboBox_SelectedIndexChanged);

			// Try to autoconnect
			try
			{
				// A short four-second timeout is used only for this startup attempt. The finally
				// block then sets 60 in every case, so later operations get the longer limit.
				timeoutTextBox.Text = "4";
				PrepareSQLServerInfo(serverComboBox.Text.Trim());
			}
			catch
			{
				// Fallback when autoconnect throws. Focus goes to the server box, Tag is marked
				// dirty so leaving the box retries the connection, and the database controls are
				// reset to the "no database" state.
				serverComboBox.Focus();
				serverComboBox.Tag = new object();
				PrepareDatabaseInfo("");
				databaseComboBox.Enabled = false;
				timeoutTextBox.Text = "15";
			}
			finally
			{
				timeoutTextBox.Text = "60";
			}
		}

		/// <summary>
		/// Opens the download page that PrepareSQLServerInfo stored in the link's Tag. Failures to
		/// launch are silently ignored.
		/// </summary>
		private void downloadLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				downloadLinkLabel.LinkVisited = true;
				Program.Open((String)downloadLinkLabel.Tag);
			}
			catch { }
		}

		/// <summary>
		/// Connects to the named server, records it in the server list, loads the database list and
		/// reports the version. It returns early with the tabs disabled when the name is empty or
		/// the connection fails. Connection errors are caught here and never reach the caller.
		/// </summary>
		private void PrepareSQLServerInfo(string SQLServerName)
		{
			if (SQLServerName == null || SQLServerName == "")
			{
				actionTabControl.Enabled = false;
				databaseComboBox.Items.Clear();
				databaseComboBox.Text = "";
				databaseComboBox.Enabled = false;
				return;
			}

			sqlServerName = SQLServerName;
			int timeout;
			// A timeout that is not a whole number is replaced by 15 seconds, and the box is
			// updated to show the value actually used.
			if (!Int32.TryParse(timeoutTextBox.Text.Trim(), out timeout))
			{
				timeout = 15;
				timeoutTextBox.Text = timeout.ToString();
			}

			// ShowLogMessage pumps messages, so the status text is painted before the blocking
			// connect below.
			ShowBlueLogMessage("Connecting to SQL server...");
			infoLabel.Text = "";
			
			try
			{
				Cursor.Current = Cursors.WaitCursor;

				// Check for new SQL server
				if (sqlServerUtility != null)
					sqlServerUtility.ChangeSQLServer(SQLServerName, timeout);
				else
					sqlServerUtility = new SQLServerUtility(SQLServerName, timeout);
				// A successful version query is what proves the connection, so a failure there
				// also lands in the "not found" branch. Tabs are stripped from the version text
				// before it goes into the label.
				infoLabel.Text += "Detected:\n" + sqlServerUtility.GetSQLServerVersion().Replace("\t", "");

				// Save valid connection
				serverComboBox.Tag = null;
				// From here on, every tab handler may assume sqlServerUtility points at a
				// reachable server.
				actionTabControl.Enabled = true;
			}
			catch
			{
				infoLabel.Text += "SQL Server not found!";
				ShowLogMessage(infoLabel.Text);

				actionTabControl.Enabled = false;
				databaseComboBox.Items.Clear();
				databaseComboBox.Text = "";
				databaseComboBox.Enabled = false;
				return;
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}

			// Add new SQL server to the list.
			StringCollection SQLServersList = (StringCollection)serverComboBox.DataSource;
			// The new server goes to the front and the empty placeholder is dropped, leaving the
			// browse entry last.
			if (!SQLServersList.Contains(SQLServerName))
				SQLServersList.Insert(0, SQLServerName);
			if (SQLServersList.Contains("")) SQLServersList.Remove("");
			// Setting DataSource to null and back makes the combo box rebind and show the changed
			// collection. The handler is detached meanwhile so that the rebind does not call this
			// method again.
			serverComboBox.SelectedIndexChanged -= new System.EventHandler(this.serverComboBox_SelectedIndexChanged);
			serverComboBox.DataSource = null;
			serverComboBox.DataSource = SQLServersList;
			serverComboBox.Text = SQLServerName;
			serverComboBox.SelectedIndexChanged += new System.EventHandler(this.serverComboBox_SelectedIndexChanged);

			// Look for databases
			ShowBlueLogMessage("Getting Database list...");
			databaseComboBox.Enabled = true;
			// The last used database is typed in before the list is loaded, so
			// PrepareDatabasesList checks it against the new server.
			if(!String.IsNullOrEmpty(Settings.Default.LastConnectedDatabase))
				databaseComboBox.Text = Settings.Default.LastConnectedDatabase;
			else
				databaseComboBox.Text = "";
			PrepareDatabasesList();

			// Version reporting runs after the database list is loaded, and its failure does not
			// disable the tabs.
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				
				// Check database version
				int serverVersion = sqlServerUtility.GetYearServerVersion();
				string serverEdition = sqlServerUtility.GetSQLServerEdition();
				string productLevel = sqlServerUtility.GetSQLServerProductLevel();
				// Status colour: red for 2000 at RTM, SP1 or SP2; green for 2005 at RTM; otherwise
				// plain, with the year omitted when GetYearServerVersion returns zero or less.
				if (serverVersion == 2000 && (productLevel == "RTM" || productLevel == "SP1" || productLevel == "SP2"))
				{
					ShowRedLogMessage(String.Format("2000 {0} {1}", serverEdition, productLevel));
				}
				else if(serverVersion == 2005 && productLevel == "RTM")
				{
					ShowGreenLogMessage(String.Format("2005 {0} RTM", serverEdition));
				}
				else
				{
					ShowLogMessage(String.Format("{0} {1} {2}",
						(serverVersion > 0) ? serverVersion.ToString() : "", serverEdition, productLevel));
				}

				// Check if we can offer to download new software components
				downloadLinkLabel.Visible = false;
				downloadLinkLabel.LinkVisited = false;
				// The link is placed 15 pixels below the info label, whose height changes with the
				// detected text.
				downloadLinkLabel.Top = infoLabel.Top + infoLabel.Height + 15;
				
				// Order matters. The Express Edition test runs before the general 2005 test, and
				// the Desktop Engine test before the general 2000 test, so the more specific page
				// wins. A 2005 Express Edition at RTM gets the Express page, not the general 2005
				// one.
				if (productLevel == "RTM" && serverEdition == "Express Edition")
				{
					downloadLinkLabel.Visible = true;
					downloadLinkLabel.Tag = SQLServer2005EELastSP;
				}
				else if (productLevel == "RTM" && serverVersion == 2005)
				{
					downloadLinkLabel.Visible = true;
					downloadLinkLabel.Tag = SQLServer2005LastSP;
				}
				else if (serverVersion == 2000 && serverEdition == "Desktop Engine" &&
					(productLevel == "RTM" || productLevel == "SP1" || productLevel == "SP2"))
				{
					downloadLinkLabel.Visible = true;
					downloadLinkLabel.Tag = SQLServerMSDE2000LastSP;
				}
				else if (serverVersion == 2000 && 
					(productLevel == "RTM" || productLevel == "SP1" || productLevel == "SP2"))
				{
					downloadLinkLabel.Visible = true;
					downloadLinkLabel.Tag = SQLServer2000LastSP;
				}
			}
			catch
			{
				// If any version query throws, the raw ServerVersion text is shown in red and no
				// download link is offered.
				ShowRedLogMessage(sqlServerUtility.ServerVersion);
				downloadLinkLabel.Visible = false;
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Reloads the database names from the server. If the query fails the list is left empty,
		/// but the typed name is still checked by PrepareDatabaseInfo.
		/// </summary>
		private void PrepareDatabasesList()
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;

				// Prepare DB combobox
				try
				{
					databaseComboBox.Items.Clear();
					foreach (string db in sqlServerUtility.GetDatabases())
					{
						databaseComboBox.Items.Add(db);
					}
				}
				catch { databaseComboBox.Items.Clear(); }

				// Check
				PrepareDatabaseInfo(databaseComboBox.Text.Trim());
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		private void PrepareDatabaseInfo(string DatabaseName)
		{
			try
			{
				// A missing or empty name is sent through the throw into the catch branch, which
				// holds the "database not available" button state.
				if (String.IsNullOrEmpty(DatabaseName) || !sqlServerUtility.IsDatabaseExists(DatabaseName))
					throw new Exception("");
				
				// Update data for existing database.
				btnAttachFillData.Enabled = true;
				// For an existing database: attach is off and detach on, and the backup and script
				// histories are rebound from settings.
				btnAttach.Enabled = false;
				btnDetach.Enabled = true;
				btnAttachDisconnect.Enabled = true;

				backupFileComboBox.DataSource = Settings.Default.BackupFileNames;
				backupFileComboBox.Text = "";
				btnBackupDisconnect.Enabled = true;
				btnBackupData.Enabled = true;
				btnBackupLog.Enabled = false;
				btnBackupRestoreData.Enabled = true;
				btnBackupRestoreLog.Enabled = false;

				scriptComboBox.DataSource = Settings.Default.ScriptFileNames;
				scriptComboBox.Text = "";
				btnRunScript.Enabled = true;
				// The handler is detached while the current recovery model is loaded, so that
				// reading it does not call SetRecoveryModel.
				recoveryComboBox.SelectedIndexChanged -= new System.EventHandler(this.recoveryComboBox_SelectedIndexChanged);
				recoveryComboBox.Text = sqlServerUtility.GetRecoveryModel(DatabaseName);
				recoveryComboBox.Enabled = true;
				btnShrink.Enabled = true;
				recoveryComboBox.SelectedIndexChanged += new System.EventHandler(this.recoveryComboBox_SelectedIndexChanged);
				// Log backup and log restore are only offered when the recovery model is not
				// SIMPLE, compared without regard to case.
				btnBackupLog.Enabled = !recoveryComboBox.Text.Equals("SIMPLE", StringComparison.InvariantCultureIgnoreCase);
				btnBackupRestoreLog.Enabled = btnBackupLog.Enabled;

				// Remembered only for databases that exist, so the next connection preselects a
				// real database.
				Settings.Default.LastConnectedDatabase = DatabaseName;

				// Check files
				btnAttachFillData_Click(this, EventArgs.Empty);
			}
			catch
			{
				// The database is not available.
				btnAttachFillData.Enabled = false;
				// Attach is offered whenever a name is typed, since attaching creates the database
				// under that name.
				btnAttach.Enabled = !String.IsNullOrEmpty(DatabaseName);
				btnDetach.Enabled = false;
				btnAttachDisconnect.Enabled = false;

				backupFileComboBox.DataSource = Settings.Default.BackupFileNames;
				// Index -1 clears the selection so no earlier backup path is preselected for a
				// database that is not there.
				backupFileComboBox.SelectedIndex = -1;
				btnBackupDisconnect.Enabled = false;
				btnBackupData.Enabled = false;
				btnBackupLog.Enabled = false;
				btnBackupRestoreData.Enabled = true;
				btnBackupRestoreLog.Enabled = true;

				scriptComboBox.DataSource = Settings.Default.ScriptFileNames;
				scriptComboBox.Text = "";
				btnRunScript.Enabled = String.IsNullOrEmpty(DatabaseName);
				recoveryComboBox.SelectedIndexChanged -= new System.EventHandler(this.recoveryComboBox_SelectedIndexChanged);
				recoveryComboBox.Enabled = false;
				btnShrink.Enabled = false;
				recoveryComboBox.Text = "";
			}
			// Clears the "edited" flag set by databaseComboBox_KeyPress, so Leave does not check
			// the same name again.
			databaseComboBox.Tag = null;
		}

		private object logLabelLock = new object();
		/// <summary>
		/// Shared by every status update. An empty colour leaves the label's current colour
		/// unchanged. DoEvents repaints the label at once, because the long operations that follow
		/// run on the UI thread.
		/// </summary>
		private void ShowLogMessage(string MessageText, Color MessageColor, Color BackColor)
		{
			lock (logLabelLock)
			{
				if (!MessageColor.IsEmpty) logLabel.ForeColor = MessageColor;
				if (!BackColor.IsEmpty) logLabel.BackColor = BackColor;
				logLabel.Text = MessageText;
				logLabel.Invalidate();
				Application.DoEvents();
			}
		}

		private void ShowBlueLogMessage(string MessageText)
		{
			ShowLogMessage(MessageText, Color.Blue, SystemColors.Control);
		}

		private void ShowGreenLogMessage(string MessageText)
		{
			ShowLogMessage(MessageText, Color.Green, SystemColors.Control);
		}

		private void ShowRedLogMessage(string MessageText)
		{
			// Red is applied as the background, with normal text colour, unlike the blue and green
			// variants, which colour the text.
			ShowLogMessage(MessageText, SystemColors.ControlText, Color.Red);
		}

		private void ShowLogMessage(string MessageText)
		{
			ShowLogMessage(MessageText, SystemColors.ControlText, SystemColors.Control);
		}

		/// <summary>
		/// Choosing the last item, the browse entry, opens ServerListForm. Any other item connects
		/// straight away. The handler is detached for the duration so that text changes made here
		/// do not call it again.
		/// </summary>
		private void serverComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			serverComboBox.SelectedIndexChanged -= new System.EventHandler(this.serverComboBox_SelectedIndexChanged);
			if (serverComboBox.SelectedIndex == serverComboBox.Items.Count - 1) // browser
			{
				ServerListForm dialog = new ServerListForm();
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					// The chosen server is connected before its name is shown in the box. On
					// cancel, the previous server's name is put back so the browse entry text does
					// not stay in the box.
					string s = dialog.ServerName;
					PrepareSQLServerInfo(s);
					serverComboBox.Text = s;
				}
				else
					serverComboBox.Text = sqlServerName;
			}
			else
			{
				PrepareSQLServerInfo((String)serverComboBox.SelectedItem);
			}
			serverComboBox.SelectedIndexChanged += new System.EventHandler(this.serverComboBox_SelectedIndexChanged);
		}

		/// <summary>
		/// Tag works as an "edited" flag. KeyPress sets it, a successful connection clears it.
		/// Leaving the box reconnects only when the name was typed since the last successful
		/// connect.
		/// </summary>
		private void serverComboBox_Leave(object sender, EventArgs e)
		{
			if (serverComboBox.Tag != null)
			{
				try
				{
					PrepareSQLServerInfo(serverComboBox.Text);
				}
				catch
				{
					// Keeps focus in the box and the dirty flag set, so the user can correct the
					// name.
					serverComboBox.Focus();
					serverComboBox.Tag = new object();
					PrepareDatabaseInfo("");
					databaseComboBox.Enabled = false;
				}
			}
		}

		private void serverComboBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Enter connects immediately and is marked handled so the key goes no further. Any
			// other key marks the text as edited.
			if (e.KeyChar.CompareTo((char)Keys.Enter) == 0)
			{
				PrepareSQLServerInfo(serverComboBox.Text);
				e.Handled = true;
			}
			else if (serverComboBox.Tag == null)
			{
				serverComboBox.Tag = new object();
			}
		}

		/// <summary>
		/// Selecting a database from the list checks it and updates the buttons at once, with no
		/// need to press Enter or leave the box.
		/// </summary>
		private void databaseComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			PrepareDatabaseInfo(databaseComboBox.Text);
		}

		private void databaseComboBox_Leave(object sender, EventArgs e)
		{
			if (databaseComboBox.Tag != null)
			{
				PrepareDatabaseInfo(databaseComboBox.Text);
			}
		}

		/// <summary>
		/// Same "edited" flag scheme as the server box: Enter checks now, other keys mark the text
		/// for checking on Leave.
		/// </summary>
		private void databaseComboBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar.CompareTo((char)Keys.Enter) == 0)
			{
				PrepareDatabaseInfo(databaseComboBox.Text);
				e.Handled = true;
			}
			else if (databaseComboBox.Tag == null)
			{
				databaseComboBox.Tag = new object();
			}
		}

		/// <summary>
		/// Also called by PrepareDatabaseInfo each time an existing database is selected, so the
		/// attach paths always show that database's files.
		/// </summary>
		private void btnAttachFillData_Click(object sender, EventArgs e)
		{
			// Get attaching data.
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				string database = databaseComboBox.Text.Trim();
				StringCollection names = sqlServerUtility.GetDatabaseFiles(database);
				// The first name returned is taken as the data file and the second as the log
				// file; missing entries give empty boxes. A null result reloads the database list.
				if (names != null)
				{
					attachDataTextBox.Text = (names.Count > 0) ? names[0].Trim() : "";
					attachLogTextBox.Text = (names.Count > 1) ? names[1].Trim() : "";
				}
				else
					PrepareDatabasesList();
			}
			catch (Exception ex)
			{
				Program.ShowError(ex);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		private void btnAttachOpenData_Click(object sender, EventArgs e)
		{
			// The file dialog is built on the server connection, and existence checks go through
			// sqlServerUtility, so the paths are ones the server can reach.
			using (OpenFileForm dialog = new OpenFileForm(sqlServerUtility.GetSqlConnection()))
			{
				dialog.SetFilter("Database files (*.mdf)|*.mdf|All files (*.*)|*.*");
				string fileName = attachDataTextBox.Text.Trim();
				// A path ending in a backslash is a folder only, so a default file name is added
				// to give the dialog a starting file.
				if (fileName.EndsWith(@"\"))
					fileName = fileName + @"database_data.mdf";
				dialog.SetFileName(fileName);

				// Select file
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					fileName = dialog.GetFileName();
					attachDataTextBox.Text = fileName;
					// Look for log.
					try
					{
						// Guesses the log file from the chosen data file. It tries the same name
						// with .ldf, then the same name plus "_log.ldf". For D:\Data\Shop.mdf it
						// tries D:\Data\Shop.ldf, then D:\Data\Shop_log.ldf. When neither exists
						// the log box is left as it was.
						fileName = Path.ChangeExtension(fileName, "ldf");
						if (sqlServerUtility.IsFileExists(fileName))
							attachLogTextBox.Text = fileName;
						else
						{
							fileName = Path.Combine(
								Path.GetDirectoryName(fileName), 
								Path.GetFileNameWithoutExtension(fileName) + "_log.ldf");
							if (sqlServerUtility.IsFileExists(fileName))
								attachLogTextBox.Text = fileName;
						}
					}
					catch { }
				}
			}
		}

		private void btnAttachOpenLog_Click(object sender, EventArgs e)
		{
			using (OpenFileForm dialog = new OpenFileForm(sqlServerUtility.GetSqlConnection()))
			{
				dialog.SetFilter("Log files (*.ldf)|*.ldf|All files (*.*)|*.*");
				string fileName = attachLogTextBox.Text.Trim();
				if (fileName.EndsWith(@"\"))
					fileName = fileName + @"database_log.ldf";
				dialog.SetFileName(fileName);

				// Select file
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					fileName = dialog.GetFileName();
					attachLogTextBox.Text = fileName;
				}
			}
		}

		/// <summary>
		/// Attaches only when the data file exists on the server and no database of that name
		/// exists yet; when the name is taken nothing happens and no message appears. A missing log
		/// file is passed as an empty string.
		/// </summary>
		private void btnAttach_Click(object sender, EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				string data = attachDataTextBox.Text.Trim();
				if (!String.IsNullOrEmpty(data) && sqlServerUtility.IsFileExists(data))
				{
					string database = databaseComboBox.Text.Trim();
					if (!sqlServerUtility.IsDatabaseExists(database))
					{
						string log = attachLogTextBox.Text.Trim();
						if (!sqlServerUtility.IsFileExists(log))
							log = "";
						sqlServerUtility.AttachDatabase(database, data, log);
						Program.ShowMessage("Attach", "Attached!");
						// Reloading the list re-runs PrepareDatabaseInfo, which switches the
						// buttons to the "existing database" state.
						PrepareDatabasesList();
					}
				}
				else
				{
					Program.ShowError("Data file not found!");
				}
			}
			catch (Exception ex)
			{
				Program.ShowError(ex);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		private void btnDetach_Click(object sender, EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				string database = databaseComboBox.Text.Trim();
				// The confirmation is asked only when the database exists, so a name that is not
				// there does nothing.
				if (sqlServerUtility.IsDatabaseExists(database) && Program.ShowWarning("Detach", "Detach the database?"))
				{
					sqlServerUtility.DetachDatabase(database);
					Program.ShowMessage("Detach", "Detached!");
					PrepareDatabasesList();
				}
			}
			catch (Exception ex)
			{
				Program.ShowError(ex);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		private void btnAttachDisconnect_Click(object sender, EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				string database = databaseComboBox.Text.Trim();
				// Sessions are killed only when at least one connection is open and the user
				// confirms.
				if (sqlServerUtility.GetConnectionCount(database) > 0 &&
					Program.ShowWarning("There is a database connection. If you press YES then all active connections will be terminated that can result in data loss!"))
				{
					sqlServerUtility.KillSessionPIDs(database);
				}
			}
			catch (Exception ex)
			{
				Program.ShowError(ex);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		private void btnBackupOpenFile_Click(object sender, EventArgs e)
		{
			using (OpenFileForm dialog = new OpenFileForm(sqlServerUtility.GetSqlConnection()))
			{
				dialog.SetFilter("Backup files (*.bak)|*.bak|All files (*.*)|*.*");
				string fileName = backupFileComboBox.Text.Trim();
				if (fileName.EndsWith(@"\"))
					fileName = fileName + @"database.bak";
				dialog.SetFileName(fileName);

				// Select file
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					fileName = dialog.GetFileName();
					backupFileComboBox.Text = fileName;
				}
			}
		}

		private void btnBackupDisconnect_Click(object sender, EventArgs e)
		{
			// The backup tab's disconnect button shares the attach tab's handler.
			btnAttachDisconnect_Click(sender, e);
		}

		/// <summary>
		/// Backs up the database to the chosen file, asking before an existing file is overwritten,
		/// then adds the path to the saved backup history.
		/// </summary>
		private void btnBackupData_Click(object sender, EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				string database = databaseComboBox.Text.Trim();
				if (sqlServerUtility.IsDatabaseExists(database))
				{
					string bakfile = backupFileComboBox.Text.Trim();
					// A bare file name with no folder is placed in the system directory. For
					// example "shop.bak" becomes "<SystemDirectory>\shop.bak".
					if (!String.IsNullOrEmpty(bakfile) && String.IsNullOrEmpty(Path.GetDirectoryName(bakfile)))
					{
						bakfile = String.Format("{0}\\{1}", Environment.SystemDirectory, bakfile);
					}
					if (sqlServerUtility.IsFileExists(bakfile) && !Program.ShowWarning("File already exists. Do you want to overwrite it?"))
					{
						// terminate backuping
						return;
					}
					// A timeout that fails to parse makes the call use the overload without a
					// timeout argument.
					int timeout;
					if (Int32.TryParse(timeoutTextBox.Text.Trim(), out timeout))
					{
						sqlServerUtility.BackupDatabase(database, bakfile, timeout);
					}
					else sqlServerUtility.BackupDatabase(database, bakfile);
					Program.ShowMessage("Backup", "Backup done!");
					// History errors are swallowed, so a backup that worked is never reported as
					// failed.
					try
					{
						// The path is added once only; Save then Reload stores it, and the combo
						// box is rebound to the reloaded list.
						StringCollection col = Settings.Default.BackupFileNames;
						if (col.IndexOf(bakfile) < 0)
						{
							col.Add(bakfile);
							Settings.Default.Save();
							Settings.Default.Reload();
						}
						backupFileComboBox.DataSource = Settings.Default.BackupFileNames;
						backupFileComboBox.Text = bakfile;
					}
					catch { }
				}
			}
			catch (Exception ex)
			{
				Program.ShowError(ex);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Restores over an existing database after confirmation. The file must exist on the
		/// server, and a bare name is resolved to the system directory as in backup.
		/// </summary>
		private void btnBackupRestoreData_Click(object sender, EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				string database = databaseComboBox.Text.Trim();
				if (sqlServerUtility.IsDatabaseExists(database))
				{
					string bakfile = backupFileComboBox.Text.Trim();
					if (!String.IsNullOrEmpty(bakfile) && String.IsNullOrEmpty(Path.GetDirectoryName(bakfile)))
					{
						bakfile = String.Format("{0}\\{1}", Environment.SystemDirectory, bakfile);
					}
					if (String.IsNullOrEmpty(bakfile) || !sqlServerUtility.IsFileExists(bakfile))
					{
						Program.ShowError("Data file not found!");
						return;
					}
					if (Program.ShowWarning("Restore", "The database data can be overwritten, continue?"))
					{
						// Under a FULL or BULK_LOGGED model the user may say log backups will
						// follow. The database is then restored without recovery so the logs can
						// be applied; otherwise it is restored and recovered at once.
						if (!recoveryComboBox.Text.Equals("SIMPLE", StringComparison.InvariantCultureIgnoreCase) &&
							Program.ShowWarning("Restore", "Have you a log file for restore?"))
						{
							sqlServerUtility.RestoreDatabaseNoRecovery(database, bakfile);
							Program.ShowMessage("Restore", "Database was restored. You must restore a log file before you can use database!");
						}
						else
						{
							sqlServerUtility.RestoreDatabase(database, bakfile);
							Program.ShowMessage("Restore", "Database was restored");
						}
					}
				}
			}
			catch (Exception ex)
			{
				Program.ShowError(ex);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Same flow as btnBackupData_Click, but backs up the transaction log; this button is
		/// enabled only under a non-SIMPLE recovery model.
		/// </summary>
		private void btnBackupLog_Click(object sender, EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				string database = databaseComboBox.Text.Trim();
				if (sqlServerUtility.IsDatabaseExists(database))
				{
					string bakfile = backupFileComboBox.Text.Trim();
					if (!String.IsNullOrEmpty(bakfile) && String.IsNullOrEmpty(Path.GetDirectoryName(bakfile)))
					{
						bakfile = String.Format("{0}\\{1}", Environment.SystemDirectory, bakfile);
					}
					if (sqlServerUtility.IsFileExists(bakfile) && !Program.ShowWarning("File already exists. Do you want to overwrite it?"))
					{
						// terminate backuping
						return;
					}
					int timeout;
					if (Int32.TryParse(timeoutTextBox.Text.Trim(), out timeout))
					{
						sqlServerUtility.BackupLog(database, bakfile, timeout);
					}
					else sqlServerUtility.BackupLog(database, bakfile);
					Program.ShowMessage("Backup", "Backup done!");
					try
					{
						StringCollection col = Settings.Default.BackupFileNames;
						if (col.IndexOf(bakfile) < 0)
						{
							col.Add(bakfile);
							Settings.Default.Save();
							Settings.Default.Reload();
						}
						backupFileComboBox.DataSource = Settings.Default.BackupFileNames;
						backupFileComboBox.Text = bakfile;
					}
					catch { }
				}
			}
			catch (Exception ex)
			{
				Program.ShowError(ex);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Restores a log backup. Unlike the other restore, it does not check that the database
		/// exists first.
		/// </summary>
		private void btnBackupRestoreLog_Click(object sender, EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				string database = databaseComboBox.Text.Trim();
				string bakfile = backupFileComboBox.Text.Trim();
				if (!String.IsNullOrEmpty(bakfile) && String.IsNullOrEmpty(Path.GetDirectoryName(bakfile)))
				{
					bakfile = String.Format("{0}\\{1}", Environment.SystemDirectory, bakfile);
				}
				if (String.IsNullOrEmpty(bakfile) || !sqlServerUtility.IsFileExists(bakfile))
				{
					Program.ShowError("Data file not found!");
					return;
				}
				if (Program.ShowWarning("Restore", "The database data can be overwritten, continue?"))
				{
					try
					{
						// If more log files follow, this one is applied without recovery so the
						// next can be applied too. Only the last one recovers the database.
						if (Program.ShowWarning("Restore", string.Format("Have you anothet log file for restore (besides \"{0}\")?", bakfile)))
						{
							sqlServerUtility.RestoreLogNoRecovery(database, bakfile);
							Program.ShowMessage("Restore", "Database was restored. You must restore a log file before you can use database!");
						}
						else
						{
							sqlServerUtility.RestoreLog(database, bakfile);
							Program.ShowMessage("Restore", "Database was restored");
						}
					}
					catch (System.Data.SqlClient.SqlException ex)
					{
						// SQL error 4305 gets a message about restoring logs in order; any other
						// SqlException shows its own text.
						if (ex.Number == 4305)
						{
							Program.ShowError("ATTENTION: Restore log file in the order they were created.");
						}
						else
						{
							Program.ShowError(ex.Message);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Program.ShowError(ex);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Picks a script with the local file dialog, unlike the data and backup pickers, which use
		/// the server-side OpenFileForm.
		/// </summary>
		private void btnScriptOpen_Click(object sender, EventArgs e)
		{
			openFileDialog.Filter = "Script files (*.sql)|*.sql|All files (*.*)|*.*";
			openFileDialog.FilterIndex = 0;
			string fileName = scriptComboBox.Text.Trim();
			if (fileName.EndsWith(@"\"))
				fileName = fileName + @"script.sql";
			openFileDialog.FileName = fileName;

			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				scriptComboBox.Text = openFileDialog.FileName;
			}
		}

		private void btnRunScript_Click(object sender, EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				string scriptFileName = scriptComboBox.Text.Trim();
				// The script is read on this machine, so the existence check uses File.Exists, not
				// the server check. A missing file does nothing and shows no message.
				if (File.Exists(scriptFileName))
				{
					string script;
					using (StreamReader sr = File.OpenText(scriptFileName))
					{
						script = sr.ReadToEnd().Trim();
						sr.Close();
					}
					// The whole trimmed file text is sent in one call, against the database typed
					// in the box.
					sqlServerUtility.RunScript(databaseComboBox.Text.Trim(), script);
					Program.ShowMessage("Execution status", "Execution status: OK");
					try
					{
						StringCollection col = Settings.Default.ScriptFileNames;
						if (col.IndexOf(scriptFileName) < 0)
						{
							col.Add(scriptFileName);
							Settings.Default.Save();
							Settings.Default.Reload();
						}
						scriptComboBox.DataSource = Settings.Default.ScriptFileNames;
						scriptComboBox.Text = scriptFileName;
					}
					catch { }
				}
			}
			catch (Exception ex)
			{
				Program.ShowError(ex);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Applies the chosen recovery model at once, then switches log backup and log restore on
		/// or off to match. PrepareDatabaseInfo detaches this handler while it loads the current
		/// value.
		/// </summary>
		private void recoveryComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				string database = databaseComboBox.Text.Trim();
				if (sqlServerUtility.IsDatabaseExists(database))
				{
					sqlServerUtility.SetRecoveryModel(database, recoveryComboBox.Text);
					btnBackupLog.Enabled = !recoveryComboBox.Text.Equals("SIMPLE", StringComparison.InvariantCultureIgnoreCase);
					btnBackupRestoreLog.Enabled = btnBackupLog.Enabled;
				}
			}
			catch (Exception ex)
			{
				Program.ShowError(ex);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		private void btnShrink_Click(object sender, EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				string database = databaseComboBox.Text.Trim();
				if (sqlServerUtility.IsDatabaseExists(database))
				{
					sqlServerUtility.ShrinkDatabase(database);
					// Under a non-SIMPLE model an extra note is shown before the done message.
					if (!recoveryComboBox.Text.Equals("SIMPLE", StringComparison.InvariantCultureIgnoreCase))
						Program.ShowMessage("Shrink", "To increase efficiency of shrinking of active database log, backup database or log first.");
					Program.ShowMessage("Shrink", "Shrinked!");
				}
			}
			catch (Exception ex)
			{
				Program.ShowError(ex);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Shared DragEnter handler for all four path boxes: only file drops are accepted, and
		/// shown as a copy.
		/// </summary>
		private void fileTextBox_DragEnter(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
				e.Effect = DragDropEffects.Copy;
			else
				e.Effect = DragDropEffects.None;
		}

		private void attachDataTextBox_DragDrop(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				try
				{
					string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
					// The first dropped file becomes the data file and an optional second one the
					// log. Attach is enabled and detach and disconnect are disabled, since a
					// dropped file suggests a database to attach.
					attachDataTextBox.Text = files[0];
					if (files.Length > 1)
						attachLogTextBox.Text = files[1];
					btnAttach.Enabled = true;
					btnDetach.Enabled = false;
					btnAttachDisconnect.Enabled = false;
					// The database name is guessed from the data file name; dropping
					// "C:\Data\Shop.mdf" types "Shop".
					databaseComboBox.Text = Path.GetFileNameWithoutExtension(files[0]);
				}
				catch { }
			}
		}

		private void attachLogTextBox_DragDrop(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				try
				{
					string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
					// Only the first dropped file is used; the attach button is left as it was.
					attachLogTextBox.Text = files[0];
					btnDetach.Enabled = false;
					btnAttachDisconnect.Enabled = false;
				}
				catch { }
			}
		}

		private void backupFileComboBox_DragDrop(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				try
				{
					string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
					// Only the first dropped file is used; the backup buttons check existence when
					// clicked.
					backupFileComboBox.Text = files[0];
				}
				catch { }
			}
		}

		private void scriptComboBox_DragDrop(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				try
				{
					string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
					scriptComboBox.Text = files[0];
				}
				catch { }
			}
		}

		private void MainForm_HelpButtonClicked(object sender, CancelEventArgs e)
		{
			// The title-bar help button opens the same help page as linkLabel1. Setting Cancel
			// stops the HelpRequested event from being raised as well.
			linkLabel1_LinkClicked(sender, null);
			// Canceling call of HelpRequested event
			e.Cancel = true;
		}

		private void companyLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				Program.Open("http://www.vendor.example/evvono.aspx");
				companyLinkLabel.LinkVisited = true;
			}
			catch { }
		}

		private void mailLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				const string mailAddress = "mailto:support@vendor.example?subject=evvoNo Support";
				Program.Open(mailAddress);
				mailLinkLabel.LinkVisited = true;
			}
			catch { }
		}

		private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// The help page is "help.html" in the executable's own folder, with a separator added
			// when the folder path lacks one.
			string fileName = Path.GetDirectoryName(Application.ExecutablePath);
			if (!fileName.EndsWith(Path.DirectorySeparatorChar.ToString()))
				fileName += Path.DirectorySeparatorChar;
			fileName += "help.html";

			try
			{
				Program.Open(fileName);
				linkLabel1.LinkVisited = true;
			}
			catch { }
		}

		private void linkLabel2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				Program.Open("http://www.vendor.example/evvono_video.aspx");
				linkLabel2.LinkVisited = true;
			}
			catch { }
		}

		private void databaseComboBox_DrawItem(object sender, DrawItemEventArgs e)
		{
			e.DrawBackground();
			Brush myBrush = Brushes.Black;
			// Items are drawn by hand. The selected item is drawn in white, and the names master,
			// tempdb, model and msdb are greyed when not selected so user databases stand out.
			string item = (String)databaseComboBox.Items[e.Index];
			if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
			{
				myBrush = Brushes.White;
			}
			else if (item == "master" || item == "tempdb" || item == "model" || item == "msdb")
			{
				myBrush = Brushes.Gray;
			}
			e.Graphics.DrawString(databaseComboBox.Items[e.Index].ToString(), e.Font, myBrush, e.Bounds, StringFormat.GenericDefault);
			e.DrawFocusRectangle();
		}
	}
}
