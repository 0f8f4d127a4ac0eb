/*
 * Lets the user pick a file path on the machine running the SQL Server behind an open connection,
 * browsing its drives and folders through xp_fixeddrives and xp_dirtree. The caller passes the
 * connection, may call SetFilter and SetFileName before showing the dialog, and reads the result
 * with GetFileName. When shown, the form lists drives as root nodes, then walks the tree to the
 * preset path. Folders load their contents lazily on each expand, and selecting a node fills the
 * folder and name text boxes that GetFileName joins back into a path.
 */
namespace evvoNo
{
    using System;
    using System.Windows.Forms;
    using System.Data.SqlClient;
    using System.IO;
    using System.Data;

    /// <summary>
    /// Форма выбора файла
    /// </summary>
    public partial class OpenFileForm : Form
    {
        #region const, readonly

        /// <summary>
        /// Connection used for every directory query; it must already be open when the form is
        /// shown, and nothing here opens or closes it.
        /// </summary>
        protected SqlConnection sqlConnection = null;

        #endregion

        #region field

        /// <summary>
        /// Wildcard patterns index-aligned with the file type combo items; null until SetFilter
        /// runs.
        /// </summary>
        protected string[] filtersExt = null;

        #endregion

        #region  function

        /// <summary>
        /// Конструктор
        /// </summary>
        public OpenFileForm()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="SQLConnection">Подключение</param>
        public OpenFileForm(SqlConnection SQLConnection)
            : this()
        {
            this.sqlConnection = SQLConnection;
        }

        #endregion

        #region events handler

        /// <summary>
        /// Событие формы. Отображение формы
        /// </summary>
        /// <param name="sender">Объект вызвавший</param>
        /// <param name="e">Параметры события</param>
        private void OpenFileForm_Shown(object sender, EventArgs e)
        {
            // Without an open connection no query can run, so the dialog cancels itself and
            // ShowDialog returns Cancel.
            if (this.sqlConnection == null || this.sqlConnection.State != ConnectionState.Open)
            {
                this.DialogResult = DialogResult.Cancel;
                this.Close();

                return;
            }

            // Drives must exist as nodes before PrepareFileLocation can walk down to the path
            // preset through SetFileName.
            this.PrepareDrives();
            this.PrepareFileLocation(this.GetFileName());
        }

        /// <summary>
        /// Событие формы. Раскрытие требуемого узла
        /// </summary>
        /// <param name="sender">Объект вызвавший</param>
        /// <param name="e">Параметры события</param>
        private void filesTreeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // Children are reloaded on every expand, so collapsing and reopening a folder re-reads
            // it from the server with the current filter.
            this.PrepareExpandNode(e.Node);
        }

        /// <summary>
        /// Событие формы. Выбор узла
        /// </summary>
        /// <param name="sender">Объект вызвавший</param>
        /// <param name="e">Параметры события</param>
        private void filesTreeView_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            try
            {
                string nodePath = e.Node.FullPath;

                // Unexpanded folders still hold their empty placeholder child, so they count as
                // folders here; file nodes never get children and go to SetFileName.
                if (e.Node.Nodes.Count > 0 || e.Node.IsExpanded)
                {
                    this.selectedPathTextBox.Text = nodePath;
                    this.fileNameTextBox.Text = string.Empty;
                }
                else
                    this.SetFileName(nodePath);
            }
            catch
            {
                // Any failure clears both boxes, so GetFileName then returns an empty string.
                this.selectedPathTextBox.Text = string.Empty;
                this.fileNameTextBox.Text = string.Empty;
            }
        }

        /// <summary>
        /// Событие формы. Изменение выбранного типа файла
        /// </summary>
        /// <param name="sender">Объект вызвавший</param>
        /// <param name="e">Параметры события</param>
        private void fileTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Changes made while the combo is disabled are ignored.
            if (this.fileTypeComboBox.Enabled)
            {
                // Removing file nodes during the rebuild can move the selection, which would
                // otherwise overwrite the path and name boxes.
                this.filesTreeView.BeforeSelect -= this.filesTreeView_BeforeSelect;
                try
                {
                    // A SelectedIndex of -1 throws here; the catch reports it and the handler is
                    // still restored.
                    string filter = this.filtersExt[this.fileTypeComboBox.SelectedIndex];

                    // Only the drives are visited here; RebuildNode recurses into expanded folders
                    // itself.
                    foreach (TreeNode node in this.filesTreeView.Nodes)
                        this.RebuildNode(node, filter);
                }
                catch (Exception ex)
                {
                    Program.ShowError(ex);
                }
                finally
                {
                    this.filesTreeView.BeforeSelect += this.filesTreeView_BeforeSelect;
                }

                // Re-selects the path that was current before the rebuild; if the file is now
                // filtered out, its folder is selected and the name kept.
                this.PrepareFileLocation(this.GetFileName());
            }
        }

        /// <summary>
        /// Событие формы. Изменение введенного имени файла
        /// </summary>
        /// <param name="sender">Объект вызвавший</param>
        /// <param name="e">Параметры события</param>
        private void fileNameTextBox_TextChanged(object sender, EventArgs e)
        {
            // OK stays disabled while the name is empty or whitespace only.
            this.btnOk.Enabled = this.fileNameTextBox.Text.Trim().Length > 0;
        }

        #endregion

        #region privat function

        /// <summary>
        /// Подготовка корневых элементов
        /// </summary>
        private void PrepareDrives()
        {
            try
            {
                // Clears any earlier tree so drives are not duplicated.
                this.filesTreeView.Nodes.Clear();

                using(SqlCommand sqlCommand = this.sqlConnection.CreateCommand())
                {
                    // Returns one row per fixed drive with the drive letter in the first column.
                    sqlCommand.CommandText = "EXECUTE master.dbo.xp_fixeddrives";

                    using(SqlDataReader dataReader = sqlCommand.ExecuteReader())
                    {
                        while(dataReader.Read())
                        {
                            // Letter "C" becomes "C:", the form FullPath and the path chunks in
                            // PrepareFileLocation use.
                            TreeNode driveNode = new TreeNode(string.Format("{0}:", dataReader[0]));
                            // Name mirrors Text because TreeNodeCollection.Find matches on Name.
                            driveNode.Name = driveNode.Text;
                            driveNode.ImageIndex = 0;
                            driveNode.SelectedImageIndex = 0;
                            // Placeholder child makes the drive expandable so BeforeExpand fires;
                            // PrepareExpandNode replaces it.
                            driveNode.Nodes.Add(string.Empty);

                            this.filesTreeView.Nodes.Add(driveNode);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Program.ShowError(ex);
            }
        }

        /// <summary>
        /// Подготовка требуемого расположения файла
        /// </summary>
        /// <param name="FileName">Имя файла</param>
        private void PrepareFileLocation(string FileName)
        {
            if(string.IsNullOrEmpty(FileName))
                return;

            // RemoveEmptyEntries drops the empty piece a trailing separator leaves, as in
            // "C:\Backup\".
            string[] pathChunk = FileName.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            if(pathChunk.Length == 0)
                return;

            TreeNodeCollection currentNodes = this.filesTreeView.Nodes;
            TreeNode currentNode = null;

            foreach(string chunk in pathChunk)
            {
                // Searches only the direct children of the current level.
                TreeNode[] foundNodes = currentNodes.Find(chunk, false);
                if(foundNodes.Length == 0)
                {
                    // A missing segment leaves the deepest node found selected, or no node if the
                    // drive itself is missing. A missing file in a folder that was found (a new file,
                    // or one the filter hides) keeps its name, which selecting the folder cleared.
                    this.filesTreeView.SelectedNode = currentNode;
                    // For "C:\Backup\db.bak", three chunks: the Backup node is at level 1 = 3 - 2,
                    // so the missing chunk is the file name.
                    if(currentNode != null && currentNode.Level == pathChunk.Length - 2)
                        this.fileNameTextBox.Text = chunk;
                    break;
                }

                currentNode = foundNodes[0];
                // Expanding fires BeforeExpand, which loads children at once, so the next Find
                // sees them.
                currentNode.Expand();
                // Selecting fires BeforeSelect, which fills the text boxes for this node.
                this.filesTreeView.SelectedNode = currentNode;
                currentNodes = currentNode.Nodes;
            }
        }

        [Obsolete("Используйте свойство Node.FullPath", true)]
        private string GetFullPathForNode(TreeNode Node)
        {
            string nodeName = Node.Text;
            TreeNode curNode = Node;

            while(curNode.Parent != null)
            {
                curNode = curNode.Parent;
                nodeName = string.Format("{0}{1}{2}", curNode.Text, Path.DirectorySeparatorChar, nodeName);
            }

            return nodeName;
        }

        /// <summary>
        /// Подготовка раскрытия узла
        /// </summary>
        /// <param name="Node">Узел</param>
        private void PrepareExpandNode(TreeNode Node)
        {
            try
            {
                // Removes the placeholder or previously loaded children before reloading.
                Node.Nodes.Clear();

                DataSet dataSet = new DataSet();
                // Depth 1 lists only direct entries; the last 1 includes files, marked by file = 1
                // in the result.
                using(SqlDataAdapter adapter = new SqlDataAdapter("EXECUTE master.dbo.xp_dirtree @path, 1, 1 ", this.sqlConnection))
                {
                    adapter.SelectCommand.Parameters.AddWithValue("@path", Node.FullPath);
                    adapter.Fill(dataSet, "Folders");
                }

                DataView sortedDataView = new DataView(dataSet.Tables["Folders"]);
                // The filter applies only once SetFilter has enabled the combo and the index is
                // within the pattern array.
                if(this.fileTypeComboBox.Enabled && this.fileTypeComboBox.SelectedIndex < this.filtersExt.Length && this.fileTypeComboBox.SelectedIndex >= 0)
                    sortedDataView.RowFilter = string.Format("file = 0 OR subdirectory LIKE '{0}'", this.filtersExt[this.fileTypeComboBox.SelectedIndex]);
                // Sorting on file first puts folders (0) ahead of files (1), each group by name.
                sortedDataView.Sort = "file, subdirectory";

                foreach(DataRowView rowView in sortedDataView)
                {
                    TreeNode newNode = new TreeNode(rowView["subdirectory"].ToString());
                    newNode.Name = newNode.Text;
                    // Image 1 marks a folder, image 2 a file.
                    newNode.ImageIndex = rowView["file"].ToString().Equals("0") ? 1 : 2;
                    newNode.SelectedImageIndex = newNode.ImageIndex;

                    if(newNode.ImageIndex == 1)
                        newNode.Nodes.Add(string.Empty);

                    Node.Nodes.Add(newNode);
                }
            }
            catch(Exception ex)
            {
                Program.ShowError(ex);
            }
        }

        /// <summary>
        /// Подготовка фильтра файла
        /// </summary>
        /// <param name="Filter">Фильтр файла</param>
        public void SetFilter(string Filter)
        {
            // "Backups|*.bak|All|*.*" gives four parts and two entries: items "Backups", "All" and
            // patterns "*.bak", "*.*"; an odd trailing part is dropped.
            string[] filters = Filter.Split('|');
            this.filtersExt = new string[filters.Length / 2];

            for(int i=0; i<this.filtersExt.Length; i++)
            {
                this.fileTypeComboBox.Items.Add(filters[i * 2]);
                this.filtersExt[i] = filters[i * 2 + 1];
            }

            // Needs at least one description|pattern pair, or selecting index 0 throws.
            this.fileTypeComboBox.SelectedIndex = 0;
            this.fileTypeComboBox.Enabled = true;
        }

        /// <summary>
        /// Перестроить узел согласно требованиям
        /// </summary>
        /// <param name="Node">Узел</param>
        /// <param name="Filter">Фильтр файла</param>
        private void RebuildNode(TreeNode Node, string Filter)
        {
            // A collapsed node with children is skipped; its contents are reloaded with the
            // current filter when it is next expanded.
            if(Node.Nodes.Count > 0 && !Node.IsExpanded)
                return;

            // список удаляемых узлов
            System.Collections.Generic.List<TreeNode> elementsToRemove = new System.Collections.Generic.List<TreeNode>(Node.Nodes.Count);

            // Removal is deferred because the Nodes collection cannot change inside its own
            // foreach.
            foreach (TreeNode childNode in Node.Nodes)
            {
                // Nodes with no children that are not expanded are treated as files; folders stay,
                // and expanded ones are rebuilt recursively first.
                if (childNode.Nodes.Count == 0 && childNode.IsExpanded == false)
                    elementsToRemove.Add(childNode);
                else if (childNode.IsExpanded)
                    this.RebuildNode(childNode, Filter);
            }

            foreach (TreeNode removeNode in elementsToRemove)
                removeNode.Remove();

            // перестроение узла
            DataSet dataSet = new DataSet();
            // Re-reads this folder so the files matching the new pattern can be added back.
            using(SqlDataAdapter adapter = new SqlDataAdapter("EXECUTE master.dbo.xp_dirtree @path, 1, 1 ", this.sqlConnection))
            {
                adapter.SelectCommand.Parameters.AddWithValue("@path", Node.FullPath);
                adapter.Fill(dataSet, "Folders");
            }

            DataView sortedDataView = new DataView(dataSet.Tables["Folders"]);
            // Only files are taken, since the folder nodes were kept; they are appended after the
            // folders, sorted by name.
            sortedDataView.RowFilter = string.Format("file <> 0 AND subdirectory LIKE '{0}'", Filter);
            sortedDataView.Sort = "file, subdirectory";

            foreach(DataRowView rowView in sortedDataView)
            {
                TreeNode newNode = new TreeNode(rowView["subdirectory"].ToString());
                newNode.Name = newNode.Text;
                newNode.ImageIndex = 2;
                newNode.SelectedImageIndex = 2;

                Node.Nodes.Add(newNode);
            }
        }

        /// <summary>
        /// Подготовка имени файла
        /// </summary>
        /// <param name="FileName">Имя файла</param>
        public void SetFileName(string FileName)
        {
            try
            {
                // "C:\Backup\db.bak" splits into "C:\Backup" and "db.bak"; "C:\db.bak" gives "C:\"
                // as its folder.
                this.selectedPathTextBox.Text = Path.GetDirectoryName(FileName);
                this.fileNameTextBox.Text = Path.GetFileName(FileName);
            }
            catch
            {
                // A path that Path rejects clears both boxes.
                this.selectedPathTextBox.Text = string.Empty;
                this.fileNameTextBox.Text = string.Empty;
            }
        }

        /// <summary>
        /// Получить выбранное имя файла
        /// </summary>
        /// <returns>Выбранное имя файла</returns>
        public string GetFileName()
        {
            if (string.IsNullOrEmpty(this.selectedPathTextBox.Text))
                return string.Empty;

            // "C:\Backup" and "db.bak" become "C:\Backup\db.bak"; a folder already ending in a
            // separator, like "C:\", just gets the name appended. An empty name yields the folder
            // with a trailing separator.
            if (!this.selectedPathTextBox.Text.EndsWith("\\"))
                return string.Format("{0}{1}{2}", this.selectedPathTextBox.Text, Path.DirectorySeparatorChar, this.fileNameTextBox.Text.Trim());
            else
                return this.selectedPathTextBox.Text + this.fileNameTextBox.Text.Trim();
        }

        #endregion
    }
}
