/*
 * Shows one shop as a tab page: its server details, sync status counters, a checkbox tree of
 * synchronisation steps, and buttons that open editors for the shop's local tables. The
 * constructor reads the shop's table definitions to decide which tree nodes and buttons exist.
 * Starting a sync copies the tree's checked states into the shop's sync settings and runs the
 * shop's synchronisation on a new thread, passing this control as the feedback handler. Progress
 * comes back through Update, which moves to the UI thread and drives the progress bar, labels and
 * log list. A Done action re-enables the controls and clears the running flag, while a click
 * during a run only raises the flag that Abort reports.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using MelriNor.Xml;

using NorteTo ;
using NorteTo.Helpers ;
using NorteTo.Interfaces;
using NorteTo.Objects;

namespace NorteTo.UI
{
    /// <summary>
    /// Implements the feedback interface so the sync code can report to this control. Use the
    /// shop-taking constructor, since the parameterless one leaves shop null and most handlers
    /// dereference it.
    /// </summary>
    public class Shop : UserControl, NorteTo.Interfaces.IFeedbackHandler {

        /// <summary>
        /// Also used by the worker thread started in Synchronise_Click; the UI reads its settings
        /// and statistics again after Done.
        /// </summary>
        protected NorteTo.Objects.Shop shop;
        /// <summary>
        /// True from a start in Synchronise_Click until the Done feedback; while true the sync
        /// button acts as an abort button. Only touched on the UI thread, because UpdateFeedback
        /// marshals before setting it.
        /// </summary>
        protected bool Synchronising;

        public Shop() {
            InitializeComponent();
        }

        /// <summary>
        /// Each probe asks the table definition XML whether a table with that name exists. A
        /// missing orders or customers table hides its label and edit button and leaves its sync
        /// nodes out of the tree, so GetSyncTreeviewCheckbox later reads those steps as false.
        /// </summary>
        public Shop(NorteTo.Objects.Shop shop) : this() {

            this.shop = shop;

            if (shop.TableDefs.SelectSingleNode("tables/table[@name='orders']") == null) {
                lblOrders.Visible = false;
                btnEditLocalOrders.Visible = false;
            }
            if (shop.TableDefs.SelectSingleNode("tables/table[@name='customers']") == null) {
                lblCustomers.Visible = false;
                btnEditLocalCustomers.Visible = false;
            }

            // Build the sync treeview
            TreeNode node = new TreeNode();
            // Node Name values are the keys that GetSyncTreeviewCheckbox and
            // SetSyncTreeviewCheckbox search for, so renaming one here means changing those
            // lookups too. Every node starts checked.
            node.Text = "Synchroniseren met Back-office";
            node.Name = "chkSyncBO";
            node.Checked = true;

            if (shop.TableDefs.SelectSingleNode("tables/table[@name='orders']") != null) {
                TreeNode tnodeBOOrdersEx;
                tnodeBOOrdersEx = new TreeNode();
                tnodeBOOrdersEx.Text = "Orders exporteren";
                tnodeBOOrdersEx.Name = "chkSyncBOOrdersEx";
                tnodeBOOrdersEx.Checked=true ;
                node.Nodes.Add(tnodeBOOrdersEx);
            }
            if (shop.TableDefs.SelectSingleNode("tables/table[@name='customers']") != null) {
                TreeNode tnodeBOCustomersEx;
                tnodeBOCustomersEx = new TreeNode();
                tnodeBOCustomersEx.Text = "Debiteuren exporteren";
                tnodeBOCustomersEx.Name = "chkSyncBOCustomersEx";
                tnodeBOCustomersEx.Checked=true ;
                node.Nodes.Add(tnodeBOCustomersEx);

                TreeNode tnodeBOCustomersIm;
                tnodeBOCustomersIm = new TreeNode();
                tnodeBOCustomersIm.Text = "Debiteuren importeren";
                tnodeBOCustomersIm.Name = "chkSyncBOCustomersIm";
                tnodeBOCustomersIm.Checked=true ;
                node.Nodes.Add(tnodeBOCustomersIm);
            }
            // The article nodes depend on no table definition, so the back-office branch always
            // has at least these two children.
            TreeNode tnodeBOArticlesEx;
            tnodeBOArticlesEx = new TreeNode();
            tnodeBOArticlesEx.Text = "Artikelen exporteren";
            tnodeBOArticlesEx.Name = "chkSyncBOArticlesEx";
            tnodeBOArticlesEx.Checked=true ;
            node.Nodes.Add(tnodeBOArticlesEx);
            TreeNode tnodeBOArticlesIm;
            tnodeBOArticlesIm = new TreeNode();
            tnodeBOArticlesIm.Text = "Artikelen importeren";
            tnodeBOArticlesIm.Name = "chkSyncBOArticlesIm";
            tnodeBOArticlesIm.Checked=true ;
            node.Nodes.Add(tnodeBOArticlesIm);
            treeView1.Nodes.Add(node);


            // Web shop branch: articles, web groups and files always appear; price agreements need
            // the customerdiscounts table, customer download and both order nodes need the orders
            // table, and customer upload needs the customers table.
            node = new TreeNode();
            node.Text = "Synchroniseren met Webwinkel";
            node.Name = "chkSyncWS";
            node.Checked=true ;

            TreeNode tnodeWSArticlesUp;
            tnodeWSArticlesUp = new TreeNode();
            tnodeWSArticlesUp.Text = "Artikelen";
            tnodeWSArticlesUp.Name = "chkSyncWSArticlesUp";
            tnodeWSArticlesUp.Checked=true ;
            node.Nodes.Add(tnodeWSArticlesUp);

            TreeNode tnodeWSWebgroupsUp;
            tnodeWSWebgroupsUp = new TreeNode();
            tnodeWSWebgroupsUp.Text = "Webgroepen";
            tnodeWSWebgroupsUp.Name = "chkSyncWSWebgroupsUp";
            tnodeWSWebgroupsUp.Checked=true ;
            node.Nodes.Add(tnodeWSWebgroupsUp);

            TreeNode tnodeWSFilesUp;
            tnodeWSFilesUp = new TreeNode();
            tnodeWSFilesUp.Text = "Bestanden";
            tnodeWSFilesUp.Name = "chkSyncWSFilesUp";
            tnodeWSFilesUp.Checked=true ;
            node.Nodes.Add(tnodeWSFilesUp);

            if (shop.TableDefs.SelectSingleNode("tables/table[@name='customerdiscounts']") != null) {
                TreeNode tnodeWSDiscountsUp;
                tnodeWSDiscountsUp = new TreeNode();
                tnodeWSDiscountsUp.Text = "Prijsafspraken";
                tnodeWSDiscountsUp.Name = "chkSyncWSDiscountsUp";
                tnodeWSDiscountsUp.Checked=true ;
                node.Nodes.Add(tnodeWSDiscountsUp);
            }
            if (shop.TableDefs.SelectSingleNode("tables/table[@name='orders']") != null) {
                TreeNode tnodeWSCustomersDn;
                tnodeWSCustomersDn = new TreeNode();
                tnodeWSCustomersDn.Text = "Debiteuren ophalen";
                tnodeWSCustomersDn.Name = "chkSyncWSCustomersDn";
                tnodeWSCustomersDn.Checked=true ;
                node.Nodes.Add(tnodeWSCustomersDn);
            }
            if (shop.TableDefs.SelectSingleNode("tables/table[@name='customers']") != null) {
                TreeNode tnodeWSCustomersUp;
                tnodeWSCustomersUp = new TreeNode();
                tnodeWSCustomersUp.Text = "Debiteuren uploaden";
                tnodeWSCustomersUp.Name = "chkSyncWSCustomersUp";
                tnodeWSCustomersUp.Checked=true ;
                node.Nodes.Add(tnodeWSCustomersUp);
            }
            if (shop.TableDefs.SelectSingleNode("tables/table[@name='orders']") != null) {
                TreeNode tnodeWSOrdersDn;
                tnodeWSOrdersDn = new TreeNode();
                tnodeWSOrdersDn.Text = "Orders inlezen";
                tnodeWSOrdersDn.Name = "chkSyncWSOrdersDn";
                tnodeWSOrdersDn.Checked=true ;
                node.Nodes.Add(tnodeWSOrdersDn);

                TreeNode tnodeWSOrdersAutoApprove;
                tnodeWSOrdersAutoApprove = new TreeNode();
                tnodeWSOrdersAutoApprove.Text = "Orders automatisch goedkeuren";
                tnodeWSOrdersAutoApprove.Name = "chkSyncWSOrdersAutoApprove";
                tnodeWSOrdersAutoApprove.Checked=true ;
                node.Nodes.Add(tnodeWSOrdersAutoApprove);
            }
            treeView1.Nodes.Add(node);

            treeView1.ExpandAll();

            // The orders/customers shortcut checks nodes from both tables, so it is hidden unless
            // both exist.
            if (shop.TableDefs.SelectSingleNode("tables/table[@name='customers']") == null || shop.TableDefs.SelectSingleNode("tables/table[@name='orders']") == null)
                btn_SynchOrdersCustomers.Visible = false ;

            // Labels are filled only after the tree is built; both calls need a non-null shop.
            UpdateShopInfo();
            UpdateSyncInfo();

        }

        /// <summary>
        /// Null for a control built with the parameterless constructor; btnClose_Click stores this
        /// value as the last opened shop.
        /// </summary>
        public string ShopName {
            get { return (shop == null ? null : shop.Name); }
        }

        /// <summary>
        /// Called at construction and again after the settings dialog closes, because that dialog
        /// edits this same shop object.
        /// </summary>
        protected void UpdateShopInfo() {
            lblName.Text = shop.Name;
            lblServer.Text = shop.serversettings.Server;
            lblGUID.Text = shop.serversettings.Guid;
        }

        /// <summary>
        /// Runs at construction, after each Done and whenever the review dialog reports processing.
        /// The stored last-sync date is XML text converted to a DateTime and shown as day without
        /// leading zero, abbreviated month name, four-digit year and 24-hour time. When SyncStats
        /// is null the counter labels keep their previous text.
        /// </summary>
        protected void UpdateSyncInfo() {

            DateTime date = MelriNor.Xml.Utils.XmlDateToDateTime(shop.syncsettings.LastSyncDate);
            lblLastSyncDate.Text = date.ToString("d MMM yyyy, HH:mm:ss");

            if (shop.SyncStats != null) {
                lblNewProspects.Text = shop.SyncStats.prospects_active.ToString();
                lblNewOrders.Text = shop.SyncStats.orders_active.ToString();
            }

            lblFeedback.Text = "";
            lblIntermediate.Text = "";
            listboxFeedback.Text = "";
        }

        /// <summary>
        /// Explicit interface implementation reached by the sync code from its own thread; it only
        /// forwards to UpdateFeedback, which handles the thread switch.
        /// </summary>
        void IFeedbackHandler.Update(Feedback feedback) {
            UpdateFeedback(feedback);
        }

        /// <summary>
        /// Lets BeginInvoke call UpdateFeedback back with the same Feedback object on the UI
        /// thread.
        /// </summary>
        private delegate void FeedbackUpdateDelegate(Feedback feedback);

        /// <summary>
        /// Called from the worker thread, so the first step posts the call to the UI thread without
        /// waiting and returns; the posted call then finds InvokeRequired false and runs the body.
        /// Posted calls run in posting order, which the NewSection and Finished pairing below
        /// depends on.
        /// </summary>
        protected void UpdateFeedback(Feedback feedback) {

            if (this.InvokeRequired) {
                this.BeginInvoke(new FeedbackUpdateDelegate(UpdateFeedback), new object[] { feedback });
                return;
            }

            // A negative percentage leaves the bar where it is; values above 100 are capped, so
            // 150 shows as 100 and 40 as 40.
            if (feedback.Percentage >= 0)
                progressBar1.Value = Math.Min(100, feedback.Percentage);
            progressBar1.Maximum = 100;

            if (feedback.Text != null) {
                lblFeedback.Text = feedback.Text;
                lblFeedback.Refresh();
            }
            // Current 3 of total 10 shows "3/10"; both zero clears the label; any other pair, such
            // as a negative current item or current 5 with total 0, leaves the label unchanged.
            if (feedback.CurrentItem >= 0 && feedback.TotalItems > 0) {
                lblIntermediate.Text = feedback.CurrentItem.ToString() + "/" + feedback.TotalItems.ToString();
                lblIntermediate.Refresh();
            }
            else if (feedback.CurrentItem == 0 && feedback.TotalItems == 0) {
                lblIntermediate.Text = "";
                lblIntermediate.Refresh();
            }

            // A Finished action marks the line that the last NewSection selected. When nothing is
            // selected, no line is marked.
            if (feedback.Action == Feedback.Actions.FinishedSuccess) {
                if (listboxFeedback.SelectedItem != null) {
                    String str = listboxFeedback.SelectedItem.ToString();
                    str += "   OK";
                    // Rewrites the selected line in place by index, so a line X becomes "X   OK".
                    listboxFeedback.Items[listboxFeedback.SelectedIndex] = str;
                }
            }
            else if (feedback.Action == Feedback.Actions.FinishedErrors) {
                if (listboxFeedback.SelectedItem != null) {
                    String str = listboxFeedback.SelectedItem.ToString();
                    str += "   Mislukt";
                    // Same in-place rewrite, so a line X becomes "X   Mislukt".
                    listboxFeedback.Items[listboxFeedback.SelectedIndex] = str;
                }
            }
            else if (feedback.Action == Feedback.Actions.NewSection) {
                // NewSection adds a line and selects it, so the following Finished action appends its
                // result to this line.
                String str = feedback.Text;
                int iid = listboxFeedback.Items.Add(str);
                listboxFeedback.SelectedIndex = iid;
                listboxFeedback.Refresh();
            }
            else if (feedback.Action == Feedback.Actions.Report) {
                MessageBox.Show(feedback.Text, "Resultaat synchronisatie");
            }
            else if (feedback.Action == Feedback.Actions.Done) {
                // Done restores the idle state that Synchronise_Click changed: caption, enabled
                // buttons, empty bar, a closing log line that says whether the run was aborted,
                // refreshed counters, and both flags reset. AbortRequested is read for the closing
                // line before it is cleared.
                btnSynchronise.Text = "Synchroniseren";
                EnableAll();
                progressBar1.Value = 0;
                int iid = listboxFeedback.Items.Add(AbortRequested ? "Synchronisatie afgebroken" : "Gereed");
                listboxFeedback.SelectedIndex = iid;
                listboxFeedback.Refresh();
                UpdateSyncInfo();
                Synchronising = false;
                AbortRequested = false;
            }
        }

        /// <summary>
        /// Starts true, so Abort() reports true before any run has begun; Synchronise_Click clears
        /// it at each start and the Done branch clears it at the end. Abort() only reports the
        /// flag; stopping is up to the code that calls it during a run.
        /// </summary>
        protected bool AbortRequested = true;
        public bool Abort() { return AbortRequested; }

        /// <summary>
        /// The same button starts and aborts. While a run is active a click only raises
        /// AbortRequested and changes the caption; the run continues until Done arrives. On start,
        /// every checkbox state is copied into the shop's sync settings here on the UI thread,
        /// before the worker starts, so the worker reads settings instead of tree nodes.
        /// </summary>
        private void Synchronise_Click(object sender, EventArgs e) {

            if (Synchronising) {
                btnSynchronise.Text = "Bezig met afbreken...";
                AbortRequested = true;
                return;
            }
            Synchronising = true;
            AbortRequested = false;

            // The log is emptied so each run starts a fresh list. The edit buttons for local data
            // are not among those DisableAll turns off.
            listboxFeedback.Items.Clear();
            DisableAll();

            shop.syncsettings.BOSync = GetSyncTreeviewCheckbox("chkSyncBO");
            shop.syncsettings.BOSyncOrdersEx = GetSyncTreeviewCheckbox("chkSyncBOOrdersEx");
            shop.syncsettings.BOSyncCustomersEx = GetSyncTreeviewCheckbox("chkSyncBOCustomersEx");
            shop.syncsettings.BOSyncCustomersIm = GetSyncTreeviewCheckbox("chkSyncBOCustomersIm");
            shop.syncsettings.BOSyncArticlesIm = GetSyncTreeviewCheckbox("chkSyncBOArticlesIm");
            shop.syncsettings.BOSyncArticlesEx = GetSyncTreeviewCheckbox("chkSyncBOArticlesEx");
            shop.syncsettings.WSSync = GetSyncTreeviewCheckbox("chkSyncWS");
            shop.syncsettings.WSSyncArticlesUp = GetSyncTreeviewCheckbox("chkSyncWSArticlesUp");
            shop.syncsettings.WSSyncCustomersUp = GetSyncTreeviewCheckbox("chkSyncWSCustomersUp");
            shop.syncsettings.WSSyncCustomersDn = GetSyncTreeviewCheckbox("chkSyncWSCustomersDn");
            shop.syncsettings.WSSyncDiscountsUp = GetSyncTreeviewCheckbox("chkSyncWSDiscountsUp");
            shop.syncsettings.WSSyncOrdersDn = GetSyncTreeviewCheckbox("chkSyncWSOrdersDn");
            shop.syncsettings.WSSyncOrdersAutoApprove = GetSyncTreeviewCheckbox("chkSyncWSOrdersAutoApprove");
            shop.syncsettings.WSSyncWebgroupsUp = GetSyncTreeviewCheckbox("chkSyncWSWebgroupsUp");
            shop.syncsettings.WSSyncFilesUp = GetSyncTreeviewCheckbox("chkSyncWSFilesUp");

            btnSynchronise.Text = "Afbreken";
            // The thread is neither kept nor joined; the end of the run is only known through the
            // Done feedback. As a default foreground thread it keeps the process alive until
            // Synchronise returns.
            System.Threading.Thread syncthread = new Thread( new ThreadStart(Synchronise));
            syncthread.Start();
        }

        /// <summary>
        /// Shortcut: clears every checkbox, checks the order and customer steps together with both
        /// branch roots, then starts a run with that selection. Nodes this shop lacks are skipped
        /// by SetSyncTreeviewCheckbox, and the changed checkboxes remain as the tree's selection
        /// afterwards.
        /// </summary>
        private void btn_SynchOrdersCustomers_Click(object sender, EventArgs e)
        {
            SetAllSyncTreeviewCheckboxes(false);
            SetSyncTreeviewCheckbox("chkSyncBO", true);
            SetSyncTreeviewCheckbox("chkSyncBOOrdersEx", true);
            SetSyncTreeviewCheckbox("chkSyncBOCustomersEx", true);
            SetSyncTreeviewCheckbox("chkSyncBOCustomersIm", true);
            SetSyncTreeviewCheckbox("chkSyncWS", true);
            SetSyncTreeviewCheckbox("chkSyncWSCustomersUp", true);
            SetSyncTreeviewCheckbox("chkSyncWSCustomersDn", true);
            SetSyncTreeviewCheckbox("chkSyncWSOrdersDn", true);
            SetSyncTreeviewCheckbox("chkSyncWSOrdersAutoApprove", true);
            this.Synchronise_Click(sender, e);
        }

        /// <summary>
        /// Same pattern for article data: article import and export from the back office, then
        /// article, price agreement, web group and file upload.
        /// </summary>
        private void btn_SynchArticles_Click(object sender, EventArgs e)
        {
            SetAllSyncTreeviewCheckboxes(false);
            SetSyncTreeviewCheckbox("chkSyncBO", true);
            SetSyncTreeviewCheckbox("chkSyncBOArticlesIm", true);
            SetSyncTreeviewCheckbox("chkSyncBOArticlesEx", true);
            SetSyncTreeviewCheckbox("chkSyncWS", true);
            SetSyncTreeviewCheckbox("chkSyncWSArticlesUp", true);
            SetSyncTreeviewCheckbox("chkSyncWSDiscountsUp", true);
            SetSyncTreeviewCheckbox("chkSyncWSWebgroupsUp", true);
            SetSyncTreeviewCheckbox("chkSyncWSFilesUp", true);
            this.Synchronise_Click(sender, e);
        }

        /// <summary>
        /// Searches by Name through all levels and uses the first match; a missing node reads as
        /// false, for example chkSyncBOOrdersEx when there is no orders table.
        /// </summary>
        protected bool GetSyncTreeviewCheckbox(string name)
        {
            TreeNode[] nodes = treeView1.Nodes.Find(name, true);
            if (nodes.Length == 0) return false;
            if (nodes[0].Checked == false) return false;
            return true;
        }

        /// <summary>
        /// A missing name is ignored, so the shortcuts may name steps this shop does not have.
        /// </summary>
        protected void SetSyncTreeviewCheckbox(string name, bool value)
        {
            TreeNode[] nodes = treeView1.Nodes.Find(name, true);
            if (nodes.Length == 0) return ;
            nodes[0].Checked = value;
        }

        /// <summary>
        /// Walks only the roots and their direct children, which covers the two-level tree the
        /// constructor builds.
        /// </summary>
        protected void SetAllSyncTreeviewCheckboxes(bool value)
        {
            foreach(TreeNode node in this.treeView1.Nodes)
            {
                node.Checked = value;
                foreach(TreeNode subnode in node.Nodes)
                    subnode.Checked = value;
            }
        }

        /// <summary>
        /// Runs on the worker thread. The database connection stays open for the whole run and is
        /// closed in the finally block even when one of the three calls throws; Serialize and
        /// GetSyncStatistics run only if Synchronise returned normally. The statistics fetched last
        /// are what UpdateSyncInfo shows after Done.
        /// </summary>
        protected void Synchronise () {

            try {
                shop.db.OpenConnection();
                try {
                    shop.Synchronise(this);
                    shop.Serialize();
                    shop.GetSyncStatistics();
                }
                finally {
                    shop.db.CloseConnection();
                }
            }
            catch (Exception Error) {
                // Any exception, including one from opening or closing the connection, is shown in
                // a message box raised from this worker thread. On success nothing in this method
                // sends Done, so that action must come through the handler passed to
                // shop.Synchronise or the buttons stay disabled.
                MessageBox.Show("Caught exception in Synchronise Thread:\n" + Error.Message + "\nSource: " + Error.Source + "\nStacktrace:\n" + Error.StackTrace , "Program");
                // The run ends here too, so the tab can start a new one.
                UpdateFeedback(new Feedback(Feedback.Actions.Done, "Synchronisatie", 100, "Klaar", 0, 0));
            }

        }

        /// <summary>
        /// Disables the buttons that would start another run or leave the tab during one;
        /// btnSynchronise stays enabled because it serves as the abort button.
        /// </summary>
        protected void DisableAll () {
            this.btnClose.Enabled = false;
            this.Instellingen.Enabled = false;
            this.Beoordelen.Enabled = false;
            this.btn_SynchArticles.Enabled = false;
            this.btn_SynchOrdersCustomers.Enabled = false ;
        }

        /// <summary>
        /// Exact inverse of DisableAll, called only from the Done branch of UpdateFeedback.
        /// </summary>
        protected void EnableAll () {
            this.btnClose.Enabled = true;
            this.Instellingen.Enabled = true;
            this.Beoordelen.Enabled = true;
            this.btn_SynchArticles.Enabled = true;
            this.btn_SynchOrdersCustomers.Enabled = true;
        }

        /// <summary>
        /// Opened modeless with Show, so the tab stays usable meanwhile, and every Processed event
        /// refreshes the counters. When the dialog reports it is not initialised, only a message
        /// appears. The icon is loaded as an embedded resource scoped to the dialog type's
        /// namespace.
        /// </summary>
        private void Beoordelen_Click(object sender, EventArgs e) {
            BeoordelenProspects dialog = new BeoordelenProspects(shop);
            if (dialog.Initialized) {
                dialog.Icon = new System.Drawing.Icon(dialog.GetType(), "Application.ico");
                // The counters show what the review leaves pending.
                dialog.Processed += delegate { UpdateSyncInfo(); };
                dialog.Show();
            } 
            else {
                MessageBox.Show("Debiteur/prospect functionaliteit is uitgeschakeld.");
            }
        }

        private void Instellingen_Click(object sender, EventArgs e) {
            Instellingen dialog = new Instellingen(this.shop);
            dialog.Icon = new System.Drawing.Icon(dialog.GetType(), "Application.ico");
            // ShowDialog blocks until the dialog closes; Dispose is then called explicitly because
            // a form shown modally is not disposed on closing.
            dialog.ShowDialog();
            dialog.Dispose();
            // The settings dialog works on the same shop object, so the labels are refreshed after
            // it closes, and the tab header, by which the main window finds an open shop.
            UpdateShopInfo();
            this.Parent.Text = shop.Name;
        }

        /// <summary>
        /// Stores this shop's name under settings/laststate/shop, creating the path on first use,
        /// so the setting holds the name of the last closed tab.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e) {

            // Update last opened tab
            Node node = Application.Instance.Settings.SelectSingleNode("settings/laststate/shop");
            if (node != null) {
                node.Text = this.ShopName;
            }
            else {
                Application.Instance.Settings.CreatePath("settings/laststate/shop").Text = this.ShopName;
            }

            // The control must sit directly in a TabPage inside a TabControl, otherwise these
            // casts throw. Closing the last tab closes the main form. Focus leaves the page
            // first: Mono cannot move it off a page that is being removed.
            TabPage page = (TabPage) this.Parent;
            TabControl tabControl = (TabControl) page.Parent;
            tabControl.Focus();
            tabControl.TabPages.Remove(page);

            if (tabControl.TabPages.Count == 0) {
                Application.Instance.frm.Close();
            }
            else {
                // Mono can leave the tab that takes the removed one's place hidden.
                tabControl.SelectedTab.Show();
            }
        }

        /// <summary>
        /// Each local-data editor follows one pattern: open the shop's database connection, build
        /// the dialog, show it modally only if InitTable accepts the table definition, dispose it,
        /// close the connection. A missing table element reaches InitTable as null, and its result
        /// chooses between the editor and a message.
        /// </summary>
        private void btnEditLocalArticles_Click(object sender, EventArgs e) {
            shop.db.OpenConnection();
            EditTables.Articles dialog = new EditTables.Articles();
            dialog.WhereClause = "!lparent" ;
            if (dialog.InitTable(shop, shop.TableDefs.SelectSingleNode("tables/table[@name='articles']"))) {
                dialog.ShowDialog();
            }
            else {
                MessageBox.Show("Artikel functionaliteit is uitgeschakeld.");
            }
            dialog.Dispose();
            shop.db.CloseConnection();
        }

        /// <summary>
        /// Opens the same articles definition as the articles editor, but with ParentMode set and
        /// the where clause "lparent" instead of "!lparent".
        /// </summary>
        private void btnEditLocalClusters_Click(object sender, EventArgs e) {
            shop.db.OpenConnection();
            EditTables.Articles dialog = new EditTables.Articles();
            dialog.ParentMode = true ;
            dialog.WhereClause = "lparent" ;
            if (dialog.InitTable(shop, shop.TableDefs.SelectSingleNode("tables/table[@name='articles']"))) {
                dialog.ShowDialog();
            }
            else {
                MessageBox.Show("Artikelgroepering functionaliteit is uitgeschakeld.");
            }
            dialog.Dispose();
            shop.db.CloseConnection();
        }

        /// <summary>
        /// Customers use the generic table form rather than a specialised editor.
        /// </summary>
        private void btnEditLocalCustomers_Click(object sender, EventArgs e) {
            shop.db.OpenConnection();
            frmTable dialog = new frmTable();
            if (dialog.InitTable(shop, shop.TableDefs.SelectSingleNode("tables/table[@name='customers']"))) {
                dialog.ShowDialog();
            }
            else {
                MessageBox.Show("Debiteur/prospect functionaliteit is uitgeschakeld.");
            }
            dialog.Dispose();
            shop.db.CloseConnection();
        }

        /// <summary>
        /// The orders editor is held through the generic table form type, so only InitTable,
        /// ShowDialog and Dispose are used on it.
        /// </summary>
        private void btnEditLocalOrders_Click(object sender, EventArgs e) {
            shop.db.OpenConnection();
            frmTable dialog = new EditTables.Orders();
            if (dialog.InitTable(shop, shop.TableDefs.SelectSingleNode("tables/table[@name='orders']"))) {
                dialog.ShowDialog();
            }
            else {
                MessageBox.Show("Order functionaliteit is uitgeschakeld.");
            }
            dialog.Dispose();
            shop.db.CloseConnection();
        }

        /// <summary>
        /// This editor prepares itself in its constructor and reports the result through
        /// Initialized instead of InitTable; ShowInTaskbar false keeps the modal dialog out of the
        /// taskbar.
        /// </summary>
        private void btnEditLocalWebgroups_Click(object sender, EventArgs e) {
            shop.db.OpenConnection();
            EditTables.Webgroups dialog = new EditTables.Webgroups(shop);
            if (dialog.Initialized) {
                dialog.ShowInTaskbar = false;
                dialog.ShowDialog();
            }
            else {
                MessageBox.Show("Webgroep functionaliteit is uitgeschakeld.");
            }
            dialog.Dispose();
            shop.db.CloseConnection();
        }

        private void btnEditLocalFiles_Click(object sender, EventArgs e) {
            shop.db.OpenConnection();
            EditTables.Files dialog = new EditTables.Files();
            if (dialog.InitTable(shop, shop.TableDefs.SelectSingleNode("tables/table[@name='files']"))) {
                dialog.ShowDialog();
            }
            else {
                MessageBox.Show("Bestandbeheer functionaliteit is uitgeschakeld.");
            }
            dialog.Dispose();
            shop.db.CloseConnection();
        }

        /// <summary>
        /// Same pattern as the other editors, using the props table definition.
        /// </summary>
        private void btnEditLocalProperties_Click(object sender, EventArgs e)
        {
            shop.db.OpenConnection();
            EditTables.Props dialog = new EditTables.Props();
            if (dialog.InitTable(shop, shop.TableDefs.SelectSingleNode("tables/table[@name='props']"))) {
                dialog.ShowDialog();
            }
            else {
                MessageBox.Show("Eigenschappen beheer is niet actief.");
            }
            dialog.Dispose();
            shop.db.CloseConnection();
        }

        /// <summary>
        /// Same pattern, using the customartgroup table definition.
        /// </summary>
        private void btnEditLocalCustomArtgroup_Click(object sender, EventArgs e)
        {
            shop.db.OpenConnection();
            EditTables.CustomArtGroups dialog = new EditTables.CustomArtGroups();
            if (dialog.InitTable(shop, shop.TableDefs.SelectSingleNode("tables/table[@name='customartgroup']"))) {
                dialog.ShowDialog();
            }
            else {
                MessageBox.Show("Custom artikelgroepering functionaliteit is uitgeschakeld.");
            }
            dialog.Dispose();
            shop.db.CloseConnection();
        }

        /// <summary>
        /// Disposes the designer component container when it exists, then the controls through the
        /// base class.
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
        /// Designer layout: four group boxes for shop info, sync status, the sync tree with log and
        /// progress, and the local-data editors, plus the close button; it also wires each button's
        /// Click to its handler. Placeholder label texts are overwritten by UpdateShopInfo and
        /// UpdateSyncInfo.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lblGUID = new System.Windows.Forms.Label();
            this.lblServer = new System.Windows.Forms.Label();
            this.lblName = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.Instellingen = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.lblLastSyncDate = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.lblNewOrders = new System.Windows.Forms.Label();
            this.lblNewProspects = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.Beoordelen = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.btn_SynchArticles = new System.Windows.Forms.Button();
            this.btn_SynchOrdersCustomers = new System.Windows.Forms.Button();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.lblIntermediate = new System.Windows.Forms.Label();
            this.lblFeedback = new System.Windows.Forms.Label();
            this.listboxFeedback = new System.Windows.Forms.ListBox();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.btnSynchronise = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.btnEditLocalProperties = new System.Windows.Forms.Button();
            this.label13 = new System.Windows.Forms.Label();
            this.btnEditLocalFiles = new System.Windows.Forms.Button();
            this.label12 = new System.Windows.Forms.Label();
            this.btnEditLocalClusters = new System.Windows.Forms.Button();
            this.label11 = new System.Windows.Forms.Label();
            this.btnEditLocalWebgroups = new System.Windows.Forms.Button();
            this.label10 = new System.Windows.Forms.Label();
            this.btnEditLocalOrders = new System.Windows.Forms.Button();
            this.btnEditLocalCustomers = new System.Windows.Forms.Button();
            this.btnEditLocalArticles = new System.Windows.Forms.Button();
            this.lblOrders = new System.Windows.Forms.Label();
            this.lblCustomers = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.btnEditLocalCustomArtgroup = new System.Windows.Forms.Button();
            this.label8 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lblGUID);
            this.groupBox1.Controls.Add(this.lblServer);
            this.groupBox1.Controls.Add(this.lblName);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.Instellingen);
            this.groupBox1.Location = new System.Drawing.Point(20, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(335, 147);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Shop info";
            // 
            // lblGUID
            // 
            this.lblGUID.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.lblGUID.Location = new System.Drawing.Point(64, 68);
            this.lblGUID.Name = "lblGUID";
            this.lblGUID.Size = new System.Drawing.Size(263, 14);
            this.lblGUID.TabIndex = 6;
            this.lblGUID.Text = "label4";
            // 
            // lblServer
            // 
            this.lblServer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.lblServer.Location = new System.Drawing.Point(64, 46);
            this.lblServer.Name = "lblServer";
            this.lblServer.Size = new System.Drawing.Size(263, 14);
            this.lblServer.TabIndex = 5;
            this.lblServer.Text = "label4";
            // 
            // lblName
            // 
            this.lblName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.lblName.Location = new System.Drawing.Point(64, 23);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(263, 14);
            this.lblName.TabIndex = 4;
            this.lblName.Text = "label4";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(15, 68);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(34, 13);
            this.label3.TabIndex = 3;
            this.label3.Text = "GUID";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(15, 46);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(38, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Server";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 23);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Naam";
            // 
            // Instellingen
            // 
            this.Instellingen.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.Instellingen.Location = new System.Drawing.Point(67, 107);
            this.Instellingen.Name = "Instellingen";
            this.Instellingen.Size = new System.Drawing.Size(199, 23);
            this.Instellingen.TabIndex = 0;
            this.Instellingen.Text = "Instellingen";
            this.Instellingen.UseVisualStyleBackColor = true;
            this.Instellingen.Click += new System.EventHandler(this.Instellingen_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.lblLastSyncDate);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Controls.Add(this.lblNewOrders);
            this.groupBox2.Controls.Add(this.lblNewProspects);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.Beoordelen);
            this.groupBox2.Location = new System.Drawing.Point(361, 3);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(278, 147);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Synchronisatie status";
            // 
            // lblLastSyncDate
            // 
            this.lblLastSyncDate.Location = new System.Drawing.Point(127, 22);
            this.lblLastSyncDate.Name = "lblLastSyncDate";
            this.lblLastSyncDate.Size = new System.Drawing.Size(141, 16);
            this.lblLastSyncDate.TabIndex = 6;
            this.lblLastSyncDate.Text = "label7";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(9, 22);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(112, 13);
            this.label6.TabIndex = 5;
            this.label6.Text = "Laatste synchronisatie";
            // 
            // lblNewOrders
            // 
            this.lblNewOrders.Location = new System.Drawing.Point(127, 69);
            this.lblNewOrders.Name = "lblNewOrders";
            this.lblNewOrders.Size = new System.Drawing.Size(141, 13);
            this.lblNewOrders.TabIndex = 4;
            this.lblNewOrders.Text = "lblNewOrders";
            // 
            // lblNewProspects
            // 
            this.lblNewProspects.Location = new System.Drawing.Point(127, 51);
            this.lblNewProspects.Name = "lblNewProspects";
            this.lblNewProspects.Size = new System.Drawing.Size(141, 13);
            this.lblNewProspects.TabIndex = 3;
            this.lblNewProspects.Text = "lblNewProspects";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(9, 68);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(75, 13);
            this.label5.TabIndex = 2;
            this.label5.Text = "Nieuwe orders";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(9, 51);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(92, 13);
            this.label4.TabIndex = 1;
            this.label4.Text = "Nieuwe prospects";
            // 
            // Beoordelen
            // 
            this.Beoordelen.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.Beoordelen.Location = new System.Drawing.Point(63, 108);
            this.Beoordelen.Name = "Beoordelen";
            this.Beoordelen.Size = new System.Drawing.Size(161, 23);
            this.Beoordelen.TabIndex = 0;
            this.Beoordelen.Text = "Beoordelen orders/prospects";
            this.Beoordelen.UseVisualStyleBackColor = true;
            this.Beoordelen.Click += new System.EventHandler(this.Beoordelen_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox3.Controls.Add(this.btn_SynchArticles);
            this.groupBox3.Controls.Add(this.btn_SynchOrdersCustomers);
            this.groupBox3.Controls.Add(this.treeView1);
            this.groupBox3.Controls.Add(this.lblIntermediate);
            this.groupBox3.Controls.Add(this.lblFeedback);
            this.groupBox3.Controls.Add(this.listboxFeedback);
            this.groupBox3.Controls.Add(this.progressBar1);
            this.groupBox3.Controls.Add(this.btnSynchronise);
            this.groupBox3.Location = new System.Drawing.Point(183, 156);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(456, 285);
            this.groupBox3.TabIndex = 2;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Synchroniseren";
            // 
            // btn_SynchArticles
            // 
            this.btn_SynchArticles.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom));
            this.btn_SynchArticles.Location = new System.Drawing.Point(109, 256);
            this.btn_SynchArticles.Name = "btn_SynchArticles";
            this.btn_SynchArticles.Size = new System.Drawing.Size(97, 23);
            this.btn_SynchArticles.TabIndex = 7;
            this.btn_SynchArticles.Text = "Artikelen";
            this.btn_SynchArticles.UseVisualStyleBackColor = true;
            this.btn_SynchArticles.Click += new System.EventHandler(this.btn_SynchArticles_Click);
            // 
            // btn_SynchOrdersCustomers
            // 
            this.btn_SynchOrdersCustomers.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom));
            this.btn_SynchOrdersCustomers.Location = new System.Drawing.Point(6, 256);
            this.btn_SynchOrdersCustomers.Name = "btn_SynchOrdersCustomers";
            this.btn_SynchOrdersCustomers.Size = new System.Drawing.Size(97, 23);
            this.btn_SynchOrdersCustomers.TabIndex = 6;
            this.btn_SynchOrdersCustomers.Text = "Orders/klanten";
            this.btn_SynchOrdersCustomers.UseVisualStyleBackColor = true;
            this.btn_SynchOrdersCustomers.Click += new System.EventHandler(this.btn_SynchOrdersCustomers_Click);
            // 
            // treeView1
            // 
            this.treeView1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.treeView1.CheckBoxes = true;
            this.treeView1.Location = new System.Drawing.Point(6, 20);
            this.treeView1.Name = "treeView1";
            this.treeView1.Size = new System.Drawing.Size(200, 169);
            this.treeView1.TabIndex = 5;
            // 
            // lblIntermediate
            // 
            this.lblIntermediate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lblIntermediate.Location = new System.Drawing.Point(321, 209);
            this.lblIntermediate.Name = "lblIntermediate";
            this.lblIntermediate.Size = new System.Drawing.Size(129, 15);
            this.lblIntermediate.TabIndex = 4;
            this.lblIntermediate.Text = "...";
            this.lblIntermediate.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lblFeedback
            // 
            this.lblFeedback.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblFeedback.Location = new System.Drawing.Point(8, 209);
            this.lblFeedback.Name = "lblFeedback";
            this.lblFeedback.Size = new System.Drawing.Size(250, 15);
            this.lblFeedback.TabIndex = 3;
            this.lblFeedback.Text = "lblFeedback";
            // 
            // listboxFeedback
            // 
            this.listboxFeedback.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listboxFeedback.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.listboxFeedback.FormattingEnabled = true;
            this.listboxFeedback.IntegralHeight = false;
            this.listboxFeedback.Location = new System.Drawing.Point(212, 20);
            this.listboxFeedback.Name = "listboxFeedback";
            this.listboxFeedback.Size = new System.Drawing.Size(234, 169);
            this.listboxFeedback.TabIndex = 2;
            // 
            // progressBar1
            // 
            this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar1.Location = new System.Drawing.Point(6, 227);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(444, 23);
            this.progressBar1.TabIndex = 1;
            // 
            // btnSynchronise
            // 
            this.btnSynchronise.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom));
            this.btnSynchronise.Location = new System.Drawing.Point(299, 256);
            this.btnSynchronise.Name = "btnSynchronise";
            this.btnSynchronise.Size = new System.Drawing.Size(151, 23);
            this.btnSynchronise.TabIndex = 0;
            this.btnSynchronise.Text = "Synchroniseren";
            this.btnSynchronise.UseVisualStyleBackColor = true;
            this.btnSynchronise.Click += new System.EventHandler(this.Synchronise_Click);
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.Location = new System.Drawing.Point(558, 447);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 3;
            this.btnClose.Text = "Sluiten";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // groupBox4
            // 
            this.groupBox4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.groupBox4.Controls.Add(this.btnEditLocalCustomArtgroup);
            this.groupBox4.Controls.Add(this.label8);
            this.groupBox4.Controls.Add(this.btnEditLocalProperties);
            this.groupBox4.Controls.Add(this.label13);
            this.groupBox4.Controls.Add(this.btnEditLocalFiles);
            this.groupBox4.Controls.Add(this.label12);
            this.groupBox4.Controls.Add(this.btnEditLocalClusters);
            this.groupBox4.Controls.Add(this.label11);
            this.groupBox4.Controls.Add(this.btnEditLocalWebgroups);
            this.groupBox4.Controls.Add(this.label10);
            this.groupBox4.Controls.Add(this.btnEditLocalOrders);
            this.groupBox4.Controls.Add(this.btnEditLocalCustomers);
            this.groupBox4.Controls.Add(this.btnEditLocalArticles);
            this.groupBox4.Controls.Add(this.lblOrders);
            this.groupBox4.Controls.Add(this.lblCustomers);
            this.groupBox4.Controls.Add(this.label7);
            this.groupBox4.Location = new System.Drawing.Point(20, 156);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(157, 285);
            this.groupBox4.TabIndex = 4;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Lokale gegevens";
            // 
            // btnEditLocalProperties
            // 
            this.btnEditLocalProperties.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnEditLocalProperties.Location = new System.Drawing.Point(87, 82);
            this.btnEditLocalProperties.Name = "btnEditLocalProperties";
            this.btnEditLocalProperties.Size = new System.Drawing.Size(28, 23);
            this.btnEditLocalProperties.TabIndex = 13;
            this.btnEditLocalProperties.Text = "...";
            this.btnEditLocalProperties.UseVisualStyleBackColor = true;
            this.btnEditLocalProperties.Click += new System.EventHandler(this.btnEditLocalProperties_Click);
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(6, 87);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(81, 13);
            this.label13.TabIndex = 12;
            this.label13.Text = "Eigenschappen";
            // 
            // btnEditLocalFiles
            // 
            this.btnEditLocalFiles.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnEditLocalFiles.Location = new System.Drawing.Point(87, 201);
            this.btnEditLocalFiles.Name = "btnEditLocalFiles";
            this.btnEditLocalFiles.Size = new System.Drawing.Size(28, 23);
            this.btnEditLocalFiles.TabIndex = 11;
            this.btnEditLocalFiles.Text = "...";
            this.btnEditLocalFiles.UseVisualStyleBackColor = true;
            this.btnEditLocalFiles.Click += new System.EventHandler(this.btnEditLocalFiles_Click);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(7, 206);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(58, 13);
            this.label12.TabIndex = 10;
            this.label12.Text = "Bestanden";
            // 
            // btnEditLocalClusters
            // 
            this.btnEditLocalClusters.Location = new System.Drawing.Point(87, 49);
            this.btnEditLocalClusters.Name = "btnEditLocalClusters";
            this.btnEditLocalClusters.Size = new System.Drawing.Size(28, 23);
            this.btnEditLocalClusters.TabIndex = 9;
            this.btnEditLocalClusters.Text = "...";
            this.btnEditLocalClusters.UseVisualStyleBackColor = true;
            this.btnEditLocalClusters.Click += new System.EventHandler(this.btnEditLocalClusters_Click);
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(6, 54);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(44, 13);
            this.label11.TabIndex = 8;
            this.label11.Text = "Clusters";
            // 
            // btnEditLocalWebgroups
            // 
            this.btnEditLocalWebgroups.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnEditLocalWebgroups.Location = new System.Drawing.Point(87, 172);
            this.btnEditLocalWebgroups.Name = "btnEditLocalWebgroups";
            this.btnEditLocalWebgroups.Size = new System.Drawing.Size(28, 23);
            this.btnEditLocalWebgroups.TabIndex = 7;
            this.btnEditLocalWebgroups.Text = "...";
            this.btnEditLocalWebgroups.UseVisualStyleBackColor = true;
            this.btnEditLocalWebgroups.Click += new System.EventHandler(this.btnEditLocalWebgroups_Click);
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(6, 177);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(69, 13);
            this.label10.TabIndex = 6;
            this.label10.Text = "Webgroepen";
            // 
            // btnEditLocalOrders
            // 
            this.btnEditLocalOrders.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnEditLocalOrders.Location = new System.Drawing.Point(87, 143);
            this.btnEditLocalOrders.Name = "btnEditLocalOrders";
            this.btnEditLocalOrders.Size = new System.Drawing.Size(28, 23);
            this.btnEditLocalOrders.TabIndex = 5;
            this.btnEditLocalOrders.Text = "...";
            this.btnEditLocalOrders.UseVisualStyleBackColor = true;
            this.btnEditLocalOrders.Click += new System.EventHandler(this.btnEditLocalOrders_Click);
            // 
            // btnEditLocalCustomers
            // 
            this.btnEditLocalCustomers.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnEditLocalCustomers.Location = new System.Drawing.Point(87, 114);
            this.btnEditLocalCustomers.Name = "btnEditLocalCustomers";
            this.btnEditLocalCustomers.Size = new System.Drawing.Size(28, 23);
            this.btnEditLocalCustomers.TabIndex = 4;
            this.btnEditLocalCustomers.Text = "...";
            this.btnEditLocalCustomers.UseVisualStyleBackColor = true;
            this.btnEditLocalCustomers.Click += new System.EventHandler(this.btnEditLocalCustomers_Click);
            // 
            // btnEditLocalArticles
            // 
            this.btnEditLocalArticles.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnEditLocalArticles.Location = new System.Drawing.Point(87, 20);
            this.btnEditLocalArticles.Name = "btnEditLocalArticles";
            this.btnEditLocalArticles.Size = new System.Drawing.Size(28, 23);
            this.btnEditLocalArticles.TabIndex = 3;
            this.btnEditLocalArticles.Text = "...";
            this.btnEditLocalArticles.UseVisualStyleBackColor = true;
            this.btnEditLocalArticles.Click += new System.EventHandler(this.btnEditLocalArticles_Click);
            // 
            // lblOrders
            // 
            this.lblOrders.AutoSize = true;
            this.lblOrders.Location = new System.Drawing.Point(6, 148);
            this.lblOrders.Name = "lblOrders";
            this.lblOrders.Size = new System.Drawing.Size(38, 13);
            this.lblOrders.TabIndex = 2;
            this.lblOrders.Text = "Orders";
            // 
            // lblCustomers
            // 
            this.lblCustomers.AutoSize = true;
            this.lblCustomers.Location = new System.Drawing.Point(6, 119);
            this.lblCustomers.Name = "lblCustomers";
            this.lblCustomers.Size = new System.Drawing.Size(59, 13);
            this.lblCustomers.TabIndex = 1;
            this.lblCustomers.Text = "Debiteuren";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(6, 25);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(48, 13);
            this.label7.TabIndex = 0;
            this.label7.Text = "Artikelen";
            // 
            // btnEditLocalCustomArtgroup
            // 
            this.btnEditLocalCustomArtgroup.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnEditLocalCustomArtgroup.Location = new System.Drawing.Point(87, 232);
            this.btnEditLocalCustomArtgroup.Name = "btnEditLocalCustomArtgroup";
            this.btnEditLocalCustomArtgroup.Size = new System.Drawing.Size(28, 23);
            this.btnEditLocalCustomArtgroup.TabIndex = 15;
            this.btnEditLocalCustomArtgroup.Text = "...";
            this.btnEditLocalCustomArtgroup.UseVisualStyleBackColor = true;
            this.btnEditLocalCustomArtgroup.Click += new System.EventHandler(this.btnEditLocalCustomArtgroup_Click);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(7, 237);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(84, 13);
            this.label8.TabIndex = 14;
            this.label8.Text = "Custom artgroep";
            // 
            // Shop
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Name = "Shop";
            this.Size = new System.Drawing.Size(655, 480);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Button Instellingen;
        private System.Windows.Forms.Button Beoordelen;
        /// <summary>
        /// Run log: each NewSection adds and selects a line, and Finished actions append their
        /// result to the selected line.
        /// </summary>
        private System.Windows.Forms.ListBox listboxFeedback;
        /// <summary>
        /// Works in the range 0 to 100; UpdateFeedback caps incoming values and the Done branch
        /// resets it to 0.
        /// </summary>
        private System.Windows.Forms.ProgressBar progressBar1;
        /// <summary>
        /// Its caption switches between the start and abort states, set by Synchronise_Click and
        /// the Done branch.
        /// </summary>
        private System.Windows.Forms.Button btnSynchronise;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblGUID;
        private System.Windows.Forms.Label lblServer;
        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lblFeedback;
        private System.Windows.Forms.Label lblNewOrders;
        private System.Windows.Forms.Label lblNewProspects;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label lblLastSyncDate;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Label lblIntermediate;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.Button btnEditLocalArticles;
        private System.Windows.Forms.Label lblOrders;
        private System.Windows.Forms.Label lblCustomers;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Button btnEditLocalOrders;
        private System.Windows.Forms.Button btnEditLocalCustomers;
        private System.Windows.Forms.Button btnEditLocalWebgroups;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Button btnEditLocalClusters;
        private System.Windows.Forms.Label label11;
        /// <summary>
        /// Checkbox tree filled in the constructor; its node Name values are the lookup keys for
        /// the sync settings.
        /// </summary>
        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.Button btn_SynchOrdersCustomers;
        private System.Windows.Forms.Button btn_SynchArticles;
        private System.Windows.Forms.Button btnEditLocalFiles;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Button btnEditLocalProperties;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Button btnEditLocalCustomArtgroup;
        private System.Windows.Forms.Label label8;

    }

}
