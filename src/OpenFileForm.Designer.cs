namespace evvoNo
{
    partial class OpenFileForm
    {
        /// <summary>
        /// Контейнер компонентов
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Освобождение ресурсов
        /// </summary>
        /// <param name="disposing">Освобождать управляемые ресурсы</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OpenFileForm));
            this.filesTreeView = new System.Windows.Forms.TreeView();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.selectFileLabel = new System.Windows.Forms.Label();
            this.selectedPathLabel = new System.Windows.Forms.Label();
            this.selectedPathTextBox = new System.Windows.Forms.TextBox();
            this.filesTypeLabel = new System.Windows.Forms.Label();
            this.fileTypeComboBox = new System.Windows.Forms.ComboBox();
            this.FileNameLabel = new System.Windows.Forms.Label();
            this.fileNameTextBox = new System.Windows.Forms.TextBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // filesTreeView
            // 
            this.filesTreeView.AccessibleDescription = null;
            this.filesTreeView.AccessibleName = null;
            resources.ApplyResources(this.filesTreeView, "filesTreeView");
            this.filesTreeView.BackgroundImage = null;
            this.filesTreeView.Font = null;
            this.filesTreeView.ImageList = this.imageList;
            this.filesTreeView.Name = "filesTreeView";
            this.filesTreeView.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.filesTreeView_BeforeExpand);
            this.filesTreeView.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.filesTreeView_BeforeSelect);
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "");
            this.imageList.Images.SetKeyName(1, "");
            this.imageList.Images.SetKeyName(2, "");
            // 
            // selectFileLabel
            // 
            this.selectFileLabel.AccessibleDescription = null;
            this.selectFileLabel.AccessibleName = null;
            resources.ApplyResources(this.selectFileLabel, "selectFileLabel");
            this.selectFileLabel.Font = null;
            this.selectFileLabel.Name = "selectFileLabel";
            // 
            // selectedPathLabel
            // 
            this.selectedPathLabel.AccessibleDescription = null;
            this.selectedPathLabel.AccessibleName = null;
            resources.ApplyResources(this.selectedPathLabel, "selectedPathLabel");
            this.selectedPathLabel.Font = null;
            this.selectedPathLabel.Name = "selectedPathLabel";
            // 
            // selectedPathTextBox
            // 
            this.selectedPathTextBox.AccessibleDescription = null;
            this.selectedPathTextBox.AccessibleName = null;
            resources.ApplyResources(this.selectedPathTextBox, "selectedPathTextBox");
            this.selectedPathTextBox.BackgroundImage = null;
            this.selectedPathTextBox.Font = null;
            this.selectedPathTextBox.Name = "selectedPathTextBox";
            this.selectedPathTextBox.ReadOnly = true;
            // 
            // filesTypeLabel
            // 
            this.filesTypeLabel.AccessibleDescription = null;
            this.filesTypeLabel.AccessibleName = null;
            resources.ApplyResources(this.filesTypeLabel, "filesTypeLabel");
            this.filesTypeLabel.Font = null;
            this.filesTypeLabel.Name = "filesTypeLabel";
            // 
            // fileTypeComboBox
            // 
            this.fileTypeComboBox.AccessibleDescription = null;
            this.fileTypeComboBox.AccessibleName = null;
            resources.ApplyResources(this.fileTypeComboBox, "fileTypeComboBox");
            this.fileTypeComboBox.BackgroundImage = null;
            this.fileTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.fileTypeComboBox.Font = null;
            this.fileTypeComboBox.FormattingEnabled = true;
            this.fileTypeComboBox.Name = "fileTypeComboBox";
            this.fileTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.fileTypeComboBox_SelectedIndexChanged);
            // 
            // FileNameLabel
            // 
            this.FileNameLabel.AccessibleDescription = null;
            this.FileNameLabel.AccessibleName = null;
            resources.ApplyResources(this.FileNameLabel, "FileNameLabel");
            this.FileNameLabel.Font = null;
            this.FileNameLabel.Name = "FileNameLabel";
            // 
            // fileNameTextBox
            // 
            this.fileNameTextBox.AccessibleDescription = null;
            this.fileNameTextBox.AccessibleName = null;
            resources.ApplyResources(this.fileNameTextBox, "fileNameTextBox");
            this.fileNameTextBox.BackgroundImage = null;
            this.fileNameTextBox.Font = null;
            this.fileNameTextBox.Name = "fileNameTextBox";
            this.fileNameTextBox.TextChanged += new System.EventHandler(this.fileNameTextBox_TextChanged);
            // 
            // btnOk
            // 
            this.btnOk.AccessibleDescription = null;
            this.btnOk.AccessibleName = null;
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.BackgroundImage = null;
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Font = null;
            this.btnOk.Name = "btnOk";
            this.btnOk.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.AccessibleDescription = null;
            this.btnCancel.AccessibleName = null;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.BackgroundImage = null;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Font = null;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // OpenFileForm
            // 
            this.AcceptButton = this.btnOk;
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.fileNameTextBox);
            this.Controls.Add(this.FileNameLabel);
            this.Controls.Add(this.fileTypeComboBox);
            this.Controls.Add(this.filesTypeLabel);
            this.Controls.Add(this.selectedPathTextBox);
            this.Controls.Add(this.selectedPathLabel);
            this.Controls.Add(this.selectFileLabel);
            this.Controls.Add(this.filesTreeView);
            this.Font = null;
            this.MinimizeBox = false;
            this.Name = "OpenFileForm";
            this.ShowInTaskbar = false;
            this.Shown += new System.EventHandler(this.OpenFileForm_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.TreeView filesTreeView;
        private System.Windows.Forms.Label selectFileLabel;
        private System.Windows.Forms.Label selectedPathLabel;
        private System.Windows.Forms.TextBox selectedPathTextBox;
        private System.Windows.Forms.Label filesTypeLabel;
        private System.Windows.Forms.ComboBox fileTypeComboBox;
        private System.Windows.Forms.Label FileNameLabel;
        private System.Windows.Forms.TextBox fileNameTextBox;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.ImageList imageList;
    }
}
