/*
 * Shows the webgroups table as a checkbox tree and edits it in place. Each action writes straight
 * to the shop database and sets ldirty on the rows it touches. Webgroups_Load fills the tree
 * recursively from iparent links, starting at parent 0 under a root node whose Tag is null. A
 * right-click stores the clicked node in cmNode, and every context-menu handler works on that
 * node. Editing and adding go through EditRecord, which gets a copy of the webgroups table
 * definition with each field's current value set in an attribute. Ordering among siblings is held
 * in irank: the move buttons swap two ranks, and a moved group is put last under its new parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using NorteTo.Helpers;
using NorteTo.Objects;
using MelriNor.Xml;

namespace NorteTo.UI.EditTables
{
    public partial class Webgroups : Form
    {
        /// <summary>
        /// Tag object of every tree node except the root; ToString gives the description, so the
        /// node reads as the group name.
        /// </summary>
        public class WgItem
        {
            public int id;
            public string desc;
            public WgItem(int id, string desc)
            {
                this.id = id;
                this.desc = desc;
            }
            public override string ToString()
            {
                return desc;
            }
        }

        /// <summary>
        /// Shop whose db and TableDefs every handler uses; it is set only when the constructor gets
        /// past both checks.
        /// </summary>
        NorteTo.Objects.Shop shop;
        public bool Initialized = false;
        TreeNode cmNode; // node on which rightclick was done

        /// <summary>
        /// Scratch list shared by FillWorkNodesWithCheckedNodes and its callers; each caller
        /// creates a new list before filling it.
        /// </summary>
        List<TreeNode> workNodes;
        List<int> workWgIds;
        // for GetWebgroupTreeIdList()

        public Webgroups(NorteTo.Objects.Shop shop)
        {
            // On either early return InitializeComponent is not called and Initialized stays
            // false, so the form has no controls and the caller has to check Initialized before
            // showing it.
            if (shop.TableDefs == null)
            {
                return;
            }
            if (shop.TableDefs.SelectSingleNode("tables/table[@name='webgroups']") == null)
            {
                return;
            }
            InitializeComponent();
            Icon = new System.Drawing.Icon(Application.Instance.GetType(), "Application.ico");
            treeView1.OnItemRightClick += new RightClickTreeView.RightClickEventHandler(treeView1_OnItemRightClick);
            this.shop = shop;
            Initialized = true;
        }

        void Webgroups_Load(object sender, EventArgs e)
        {
            // One connection is kept open for the rank pass and the whole recursive fill, then
            // closed.
            shop.db.OpenConnection();
            // Ranks are repaired before the tree is built, so Populate_Tree's ORDER BY irank sees
            // consecutive values.
            Webgroups_InitRank();

            treeView1.BeginUpdate();

            TreeNode tn = new TreeNode("Webgroepen");
            treeView1.Nodes.Add(tn);
            Populate_Tree(0, tn);
            tn.Expand();

            treeView1.EndUpdate();

            shop.db.CloseConnection();
        }

        void Webgroups_InitRank()
        {
            // Renumbers every non-deleted group 1..n in a single sequence over the whole table,
            // not per parent, ordered by rank and then id. For example, ranks 3, 3, 7 become 1, 2,
            // 3.
            DataReader dr = this.shop.db.Query("SELECT iid, irank FROM webgroups WHERE NOT ldeleted ORDER BY irank, iid");
            if (Database.HasResults(dr))
            {
                int rank = 0;
                while (dr.Read())
                {
                    rank++;
                    if (dr.ValueInt[1] != rank)
                    {
                        // Only rows whose rank actually changes are written, and those rows are
                        // also marked dirty.
                        this.shop.db.QueryScalar("UPDATE webgroups SET ldirty=.T.,irank=? WHERE iid=?", rank, dr.ValueInt[0]);
                    }
                }
            }
            Database.Close(dr);
        }

        void Populate_Tree(int wgid, TreeNode tn)
        {
            // Depth-first load: each child row runs its own query for its children before the next
            // sibling is read. wgid 0 selects the top-level groups.
            DataReader dr = this.shop.db.Query("SELECT iid, cdesc FROM webgroups WHERE iparent=? AND NOT ldeleted ORDER BY irank", wgid);
            if (Database.HasResults(dr))
            {
                while (dr.Read())
                {
                    TreeNode newTn = new TreeNode();
                    newTn.Text = dr.ValueString["cdesc"];
                    newTn.Tag = new WgItem(dr.ValueInt["iid"], dr.ValueString["cdesc"]);
                    // With a null tn the groups become roots of the tree; Load always passes the
                    // "Webgroepen" node.
                    if (tn == null)
                    {
                        this.treeView1.Nodes.Add(newTn);
                    }
                    else { tn.Nodes.Add(newTn); }
                    this.Populate_Tree(dr.ValueInt["iid"], newTn);
                }
            }
            Database.Close(dr);
        }

        void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        void treeView1_OnItemRightClick(object sender, RightClickTreeView.RightClickEventArgs e)
        {
            // A new menu is built on every right-click. All five items read cmNode, which is set
            // just below, before the menu is shown.
            ContextMenu cm = new ContextMenu();
            cm.MenuItems.Add(new MenuItem("Bewerken", Event_Bewerken));
            cm.MenuItems.Add(new MenuItem("Verwijderen", Event_Verwijderen));
            cm.MenuItems.Add(new MenuItem("Subgroep toevoegen", Event_SubgroepToevoegen));
            cm.MenuItems.Add(new MenuItem("Artikelen in deze groep", Event_ArticlesInWebgroup));
            cm.MenuItems.Add(new MenuItem("Selectie hierheen verplaatsen", Event_HierheenVerplaatsen));

            cmNode = e.node;
            // e.X and e.Y are the mouse position inside the tree, so the menu opens at the cursor.
            cm.Show(this.treeView1, new System.Drawing.Point(e.X, e.Y));
        }

        /// <summary>
        /// The xml held in a database field; text that is no xml reads as an empty document.
        /// </summary>
        static MelriNor.Xml.Document FieldXml(string text)
        {
            try
            {
                return new MelriNor.Xml.Document(text);
            }
            catch (Exception)
            { // maybe an incompatible document structure from an older version (for example,
              // when a field was just text which was changed to an xml var)
                return new MelriNor.Xml.Document("<xml/>");
            }
        }

        void Event_Bewerken(object sender, EventArgs e)
        {
            // The root "Webgroepen" node has a null Tag, so editing it does nothing.
            if (cmNode == null) { return; }
            WgItem wg = (WgItem)cmNode.Tag;
            if (wg == null) { return; }

            MelriNor.Xml.Document rec = shop.db.QueryXML("SELECT * FROM webgroups WHERE iid=?", wg.id);
            // Values are written into a clone, so the shared TableDefs entry keeps no values from
            // this edit.
            MelriNor.Xml.Node tableDef = shop.TableDefs.SelectSingleNode("tables/table[@name='webgroups']").Clone();
            MelriNor.Xml.NodeList fields = tableDef.SelectNodes("edit//field");
            foreach (MelriNor.Xml.Node n in fields)
            {
                string fieldname = n.GetText("@name");
                // The entry in the fields section is only read for its multival flag.
                MelriNor.Xml.Node currDef = tableDef.SelectSingleNode("fields//field[@name='" + fieldname + "']");

                // Example: the name "ormdata/webalias" gives u=7, the column "ormdata", and the
                // path "xml/webalias" inside that column's xml.
                int u = fieldname.IndexOf('/'); // find slash
                // 2 types of fields are:
                // -fields in the database (like 'ormdata' or 'image').
                //  vouchers and creditcardvouchers have an xml structure stored in an ormdata database field
                // -fields that hold 1 or more values (like 'webnaam' and 'webalias'). Here the xmltag is the same as the fieldname
                if (u >= 0)
                { // we have an xmltag
                    string dbname = fieldname.Substring(0, u);
                    string dbtext = rec.GetText("result/rec/" + dbname);
                    if (dbtext.Length > 0)
                    {
                        MelriNor.Xml.Document dbxml = FieldXml(dbtext);
                        MelriNor.Xml.NodeList values = dbxml.SelectNodes("xml" + fieldname.Substring(u));
                        if (currDef.GetBool("@multival"))
                        {
                            // Each stored value becomes its own copy of the field node, numbered
                            // by idx and inserted before the template. The template itself stays
                            // with no value, giving one empty row for a new entry.
                            for (int i = 0; i < values.Count; i++)
                            {
                                MelriNor.Xml.Node node = n.Clone();
                                node.SetAttribute("idx", i.ToString());
                                node.SetAttribute("value", values[i].InnerText);
                                n.ParentNode.InsertBefore(node, n);
                            }
                        }
                        else
                        {
                            // Non-multival xml values are joined with commas; for example, two
                            // matching tags "a" and "b" give "a,b".
                            string vals = "";
                            foreach (MelriNor.Xml.Node val in values)
                            {
                                if (vals.Length > 0)
                                { vals += ","; }
                                vals += val.InnerText;
                            }
                            n.SetAttribute("value", vals);
                        }
                    }
                }
                else if (rec.SelectSingleNode("result/rec/" + fieldname) != null)
                {
                    n.SetAttribute("value", rec.GetText("result/rec/" + fieldname));
                }
            }

            EditRecord er = new EditRecord(shop);
            er.TableDef = tableDef;
            if (er.ShowDialog() == DialogResult.OK)
            {
                bool hasChanged = false;
                bool hasDirtyFlag = false;
                // Hash of the record as loaded. Multival edits never set hasChanged directly, so
                // the later hash comparison is what catches them.
                string md5old = (string)Misc.MD5(rec.OuterXml);

                // Selected again because the list now includes the copies inserted above for
                // multival values.
                fields = tableDef.SelectNodes("edit//field");
                er.RetrieveData();

                MelriNor.Xml.Node dirty = rec.SelectSingleNode("result/rec/ldirty");
                if (dirty != null)
                {
                    // A non-empty ldirty value in the form that differs from the stored one counts
                    // as an explicit choice, and the automatic dirty marking further down then
                    // leaves it alone.
                    if ((dirty.Text != tableDef.GetText("edit//field[@name='ldirty']/@value")) &&
                        (tableDef.GetText("edit//field[@name='ldirty']/@value").Length > 0))
                    {
                        hasDirtyFlag = true;
                    }
                }

                // unique field holders like webalias have to be deleted first
                foreach (MelriNor.Xml.Node n1 in tableDef.SelectNodes("fields//field[@multival='true']"))
                {
                    string fieldname = n1.GetText("@name");
                    string xmltag = "";
                    int u = fieldname.IndexOf('/'); // find slash
                    if (u > 0)
                    { // we have an xmltag
                        xmltag = "xml" + fieldname.Substring(u);
                        fieldname = fieldname.Substring(0, u);
                    }
                    dirty = rec.SelectSingleNode("result/rec/" + fieldname);
                    if (dirty != null)
                    {
                        string xmldata = dirty.InnerText;
                        if (xmldata.Length > 0)
                        {
                            MelriNor.Xml.Document dbxml = FieldXml(xmldata);
                            // All stored tags of the multival field are removed, so the next loop
                            // rebuilds the list only from the values left in the form. An empty
                            // column starts as an empty xml root.
                            dbxml.SelectNodes(xmltag).RemoveAll(); // selectnodes used because compatibility with .net 1.1
                            xmldata = dbxml.OuterXml;
                        }
                        else { xmldata = "<xml></xml>"; }
                        dirty.Text = xmldata;
                    }
                }

                foreach (MelriNor.Xml.Node n in fields)
                {
                    bool multival = tableDef.GetBool("fields/field[@name='" + n.GetText("@name") + "']/@multival");
                    string fieldname = n.GetText("@name");
                    string xmltag = "";
                    int u = fieldname.IndexOf('/');
                    if (u > 0)
                    {
                        xmltag = "xml" + fieldname.Substring(u);
                        fieldname = fieldname.Substring(0, u);
                    }
                    dirty = rec.SelectSingleNode("result/rec/" + fieldname);
                    if (dirty != null)
                    {
                        if (u > 0)
                        {
                            // Empty multival rows add nothing; single-value xml fields are always
                            // written, even when empty.
                            if ((!multival) || (n.GetText("@value").Length > 0))
                            {
                                string xmldata = dirty.InnerText;
                                if (xmldata.Length == 0) { xmldata = "<xml></xml>"; }
                                MelriNor.Xml.Document dbxml = FieldXml(xmldata);
                                // For multival, AppendPath adds a new tag for every form row. For
                                // a single value, an existing tag is reused and created only when
                                // missing.
                                MelriNor.Xml.Node tmp = dbxml.SelectSingleNode(xmltag);
                                if (multival)
                                {
                                    tmp = dbxml.AppendPath(xmltag);
                                }
                                else if (tmp == null)
                                {
                                    tmp = dbxml.CreatePath(xmltag);
                                }
                                if (tmp != null)
                                {
                                    if ((tmp.InnerText != n.GetText("@value")) && (!multival))
                                    {
                                        hasChanged = true;
                                    }
                                    tmp.InnerText = n.GetText("@value");
                                }
                                dirty.Text = dbxml.OuterXml;
                            }
                        }
                        else
                        {
                            // A change to ldirty alone does not count as a content change.
                            if ((n.GetText("@name") != "ldirty") && (dirty.Text != n.GetText("@value")))
                            {
                                hasChanged = true;
                            }
                            dirty.Text = n.GetText("@value");
                        }
                    }
                }

                // Example: editing only a webalias row leaves hasChanged false, but the column
                // text differs, so the hashes differ.
                if (!hasChanged)
                {
                    if (((string)Misc.MD5(rec.OuterXml)) != md5old)
                    {
                        hasChanged = true;
                    }
                }

                // ldirty is forced to true on a change only when the user did not set it
                // explicitly; ldirtybo is set on any change.
                if (hasChanged && (!hasDirtyFlag))
                {
                    dirty = rec.SelectSingleNode("result/rec/ldirty");
                    if (dirty != null)
                    {
                        dirty.Text = "true";
                    }
                }
                if (hasChanged)
                {
                    dirty = rec.SelectSingleNode("result/rec/ldirtybo");
                    if (dirty != null)
                    {
                        dirty.Text = "true";
                    }
                }

                // iid is removed from the element, so it is not sent as a field; the row is chosen
                // by wg.id instead.
                dirty = rec.SelectSingleNode("result/rec/iid");
                if (dirty != null) { dirty.Remove(); }
                shop.db.Update("webgroups", wg.id, rec.SelectSingleNode("/result/rec"));
            }
        }

        void Event_Verwijderen(object sender, EventArgs e)
        {
            if (cmNode == null) { return; }
            WgItem wg = (WgItem)cmNode.Tag;
            if (wg == null) { return; }
            if (System.Windows.Forms.MessageBox.Show("Weet je zeker dat je webgroep '" + cmNode.Text + "' wilt verwijderen?", "Verwijderen", System.Windows.Forms.MessageBoxButtons.OKCancel) == DialogResult.OK)
            {
                // The list holds the clicked group and all of its descendants. Each row is flagged
                // deleted and dirty rather than removed, so Populate_Tree and the rank pass skip
                // it afterwards.
                List<int> wgList = GetWebgroupTreeIdList(cmNode);
                for (int i = 0; i < wgList.Count; i++)
                {
                    shop.db.QueryScalar("UPDATE webgroups SET ldirty=.T.,ldeleted=.T. WHERE iid=?", wgList[i]);
                }
                cmNode.Remove();
            }
        }

        void Event_SubgroepToevoegen(object sender, EventArgs e)
        {
            if (cmNode == null) { return; }
            // No null check: on the root node wg is null, and the new group gets parent 0, which
            // makes it top-level.
            WgItem wg = (WgItem)cmNode.Tag;

            // add fields for new record
            Database.FieldValueCollection fieldValues = new Database.FieldValueCollection();

            // New id is the current maximum iid plus one; with iids 1..41 this gives 42, on an empty
            // table (MAX is NULL: -1) 1, as 0 is the parent of top-level groups. Two editors adding
            // at the same time can get the same id.
            int id = Math.Max(shop.db.GetValueInt("webgroups", "MAX(iid)", "1=1"), 0) + 1;

            // A query with no matching rows returns only the column names and types, which seed
            // every column with an empty string.
            DataReader columns = this.shop.db.Query("SELECT * FROM webgroups WHERE 0=1");
            foreach (string field in columns.FieldName)
            {
                fieldValues[field] = "";
            }

            fieldValues["iid"] = id;

            MelriNor.Xml.Node tableDef = shop.TableDefs.SelectSingleNode("tables/table[@name='webgroups']");
            // The definition keeps the values an earlier Bewerken put in it; a new group starts
            // empty.
            foreach (MelriNor.Xml.Node field in tableDef.SelectNodes("edit//field"))
            {
                // This works on the shared definition, not on a clone, so the emptied values stay
                // in TableDefs.
                field.SetAttribute("value", "");
            }
            MelriNor.Xml.Node id_node = tableDef.SelectSingleNode("edit//field[@name='iid']");
            if (id_node != null)
            {
                id_node.SetAttribute("value", id.ToString());
            }

            EditRecord er = new EditRecord(shop);
            er.TableDef = tableDef;
            if (er.ShowDialog() == DialogResult.OK)
            {
                er.RetrieveData();
                string cdesc = er.TableDef.GetText("edit//field[@name='cdesc']/@value");

                TreeNode tn = new TreeNode();
                // The new node text shows the id before the description, while nodes loaded by
                // Populate_Tree show only the description.
                tn.Text = id.ToString() + ". " + cdesc;
                tn.Tag = new WgItem(id, cdesc);
                this.cmNode.Nodes.Add(tn);

                // Form strings are converted by column type. A boolean is true only for exactly
                // "true", and an empty date removes the column from the insert instead of storing
                // a value.
                foreach (string field in columns.FieldName)
                {
                    string val = er.TableDef.GetText("edit//field[@name='" + field + "']/@value");
                    switch (columns.FieldType[field].ToString())
                    {
                        case "System.Int32":
                            fieldValues[field] = Misc.StringToInt(val);
                            break;
                        case "System.Boolean":
                            fieldValues[field] = (val == "true" ? true : false);
                            break;
                        case "System.DateTime":
                            if (val == "") { fieldValues.Remove(field); break; }
                            fieldValues[field] = MelriNor.Xml.Utils.XmlDateToDateTime(val);
                            break;
                        case "System.Decimal":
                            fieldValues[field] = Convert.ToDecimal(val);
                            break;
                        default:
                            fieldValues[field] = val;
                            break;
                    }
                }
                // These values are set after the conversion loop, so they replace anything typed
                // in the form for these columns.
                fieldValues["iparent"] = (wg != null) ? wg.id : 0;
                fieldValues["ldirty"] = true;
                int irank;
                {
                    // The new group goes last among its siblings; for example, siblings ranked 1
                    // to 3 give 4.
                    irank = shop.db.GetValueInt("webgroups", "MAX(irank)", "iparent=?", (wg != null) ? wg.id : 0) + 1;
                    fieldValues["irank"] = irank;
                    // Formatting with "s" and parsing back gives the current time to whole
                    // seconds.
                    fieldValues["dcreated"] = MelriNor.Xml.Utils.XmlDateToDateTime(System.DateTime.Now.ToString("s"));
                    fieldValues["dmodified"] = MelriNor.Xml.Utils.XmlDateToDateTime(System.DateTime.Now.ToString("s"));
                    fieldValues["dshow"] = MelriNor.Xml.Utils.XmlDateToDateTime("1980-01-01T00:00:00");
                    fieldValues["dexpire"] = MelriNor.Xml.Utils.XmlDateToDateTime("2099-12-31T23:59:59");
                    shop.db.Insert("webgroups", fieldValues);
                }
            }
            // Runs whether or not the dialog was confirmed, so the column-reading reader is closed
            // in both cases.
            columns.Close();
        }

        void Event_ArticlesInWebgroup(object sender, EventArgs e)
        {
            if (cmNode == null) { return; }
            WgItem wg = (WgItem)cmNode.Tag;
            if (wg == null) { return; }
            // Opened for the duration of the modal memberships dialog and closed once it returns.
            shop.db.OpenConnection();
            WebgroupsMemberships frm = new WebgroupsMemberships(shop, wg.id);
            frm.ShowInTaskbar = false;
            frm.ShowDialog();
            shop.db.CloseConnection();
        }

        void Event_HierheenVerplaatsen(object sender, EventArgs e)
        {
            // The selected node moves first, then every checked node. MoveNode refuses the clicked
            // node itself and any of its ancestors.
            if (cmNode == null) { return; }

            // Moves the selected node below the clicked node
            MoveNode(cmNode, this.treeView1.SelectedNode);

            // Moves all the checked nodes below the clicked node
            workNodes = new List<TreeNode>();
            // Collecting also clears each checkbox, so the same selection is not moved a second
            // time.
            foreach (TreeNode root in treeView1.Nodes)
            {
                FillWorkNodesWithCheckedNodes(cmNode, root);
            }
            foreach (TreeNode target in workNodes)
            {
                MoveNode(cmNode, target);
            }
        }

        /// <summary>
        /// The parent argument is not used; the walk visits item and all of its descendants,
        /// parents before children.
        /// </summary>
        void FillWorkNodesWithCheckedNodes(TreeNode parent, TreeNode item)
        {
            if (item.Checked)
            {
                workNodes.Add(item);
                item.Checked = false;
            }
            foreach (TreeNode target in item.Nodes) { FillWorkNodesWithCheckedNodes(parent, target); }
        }

        /// <summary>
        /// Returns the root's id followed by its descendants in depth-first order; the caller has
        /// already checked that the root Tag is not null.
        /// </summary>
        List<int> GetWebgroupTreeIdList(TreeNode root)
        {
            this.workWgIds = new List<int>();
            WgItem rootItem = (WgItem)root.Tag;
            this.workWgIds.Add(rootItem.id);
            FillWorkWgIds(root);
            return this.workWgIds;
        }

        void FillWorkWgIds(TreeNode root)
        {
            foreach (TreeNode node in root.Nodes)
            {
                WgItem nodeItem = (WgItem)node.Tag;
                this.workWgIds.Add(nodeItem.id);
                if (node.Nodes.Count > 0) { FillWorkWgIds(node); }
            }
        }

        bool MoveNode(TreeNode parent, TreeNode target)
        {
            // Returns false and changes nothing for missing nodes, the node itself, the root node
            // as target, or a target that is an ancestor of parent.
            if (parent == null || target == null) { return false; }
            if (parent == target) { return false; }
            WgItem pWg = (WgItem)parent.Tag;
            WgItem tWg = (WgItem)target.Tag;
            if (tWg == null) { return false; }
            // cannot move a node into its own subtree
            for (TreeNode node = parent.Parent; node != null; node = node.Parent)
            {
                if (node.Tag != null && ((WgItem)node.Tag).id == tWg.id)
                {
                    return false;
                }
            }

            // The node is detached and added as the last child, matching the last rank written
            // below. A null parent tag (the root node) stores parent 0.
            target.Remove();
            parent.Nodes.Add(target);

            int irank = shop.db.GetValueInt("webgroups", "MAX(irank)", "iparent=?", (pWg != null) ? pWg.id : 0) + 1;
            shop.db.QueryScalar("UPDATE webgroups SET iParent=?, irank=?, lDirty=.T. WHERE iid=?",
                (pWg != null) ? pWg.id : 0, irank, tWg.id);
            return true;
        }

        void SwapNodes(TreeNode tn1, TreeNode tn2)
        {
            // tn2 is put at tn1's index, so tn2 ends up in front of tn1. Move up passes (previous,
            // selected), and move down passes (selected, next).
            int index = tn1.Index;
            bool selectNewNode = false;
            TreeNodeCollection parentNodes;
            if (tn2.Parent == null)
                parentNodes = treeView1.Nodes;
            else
                parentNodes = tn2.Parent.Nodes;
            // Removing a node from a TreeView can change the selection, so it is put back on tn2
            // afterwards.
            if (treeView1.SelectedNode == tn2)
                selectNewNode = true;
            tn2.Remove();
            parentNodes.Insert(index, tn2);
            if (selectNewNode)
                treeView1.SelectedNode = tn2;

            WgItem wg1 = (WgItem)tn1.Tag;
            WgItem wg2 = (WgItem)tn2.Tag;

            // The two stored ranks are exchanged. For example, ranks 4 and 5 become 5 and 4, and
            // both rows are marked dirty.
            int irank1 = shop.db.GetValueInt("webgroups", "irank", "iid=?", wg1.id);
            int irank2 = shop.db.GetValueInt("webgroups", "irank", "iid=?", wg2.id);
            shop.db.QueryScalar("UPDATE webgroups SET irank=?, lDirty=.T. WHERE iid=?", irank2, wg1.id);
            shop.db.QueryScalar("UPDATE webgroups SET irank=?, lDirty=.T. WHERE iid=?", irank1, wg2.id);
        }

        void btnMoveUp_Click(object sender, EventArgs e)
        {
            if ((this.treeView1.SelectedNode != null) && (this.treeView1.SelectedNode.PrevNode != null))
            {
                SwapNodes(this.treeView1.SelectedNode.PrevNode, this.treeView1.SelectedNode);
            }
        }

        void btnMoveDown_Click(object sender, EventArgs e)
        {
            if ((treeView1.SelectedNode != null) && (treeView1.SelectedNode.NextNode != null))
            {
                SwapNodes(treeView1.SelectedNode, treeView1.SelectedNode.NextNode);
            }
        }

        private void synchroniseerArtikelkoppelingenVolledigOpnieuwToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Synchroniseer artikelkoppelingen volledig opnieuw?", "Bevestig aub", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // Puts a 'clear' command for art_webgrp in the sync queue under a new id, then
                // marks every link row dirty so all of them are sent again.
                shop.db.QueryScalar("INSERT INTO syncqueue (iid, table, command) VALUES (?, ?, 'clear')", shop.db.newID("syncqueue"), "art_webgrp");
                shop.db.QueryScalar("UPDATE art_webgrp SET ldirty=.T.");
            }
        }

        private void synchroniseerTabelVolledigOpnieuwToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Synchroniseer tabel volledig opnieuw?\r\n\r\nDit is veilig, hij doet niet langer een ClearShop!", "Bevestig aub", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // Marks every webgroup row dirty, deleted ones included, with no other changes.
                shop.db.QueryScalar("UPDATE webgroups SET ldirty=.T.");
            }
        }

        private void synchroniseerGemarkeerdeRecordsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Synchroniseer gemarkeerde records opnieuw?", "Bevestig aub", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // Checked nodes are gathered as in the move handler and unchecked as they are
                // collected; each one's row is then marked dirty.
                workNodes = new List<TreeNode>();
                foreach (TreeNode root in treeView1.Nodes)
                {
                    FillWorkNodesWithCheckedNodes(root, root);
                }
                foreach (TreeNode tn in workNodes)
                {
                    WgItem wgi = (WgItem)tn.Tag;
                    shop.db.QueryScalar("UPDATE webgroups SET ldirty=.T. WHERE iid=?", wgi.id);
                }
            }
        }
    }

    public class RightClickTreeView : System.Windows.Forms.TreeView
    {
        /// <summary>
        /// A right-click on a node raises OnItemRightClick instead of the normal mouse-down
        /// handling, so the clicked node does not become selected. A right-click on empty space,
        /// and every other button, gets the normal handling.
        /// </summary>
        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                TreeNode node = GetNodeAt(e.X, e.Y);
                if (node != null)
                {
                    RaiseItemRightClick(node, e.X, e.Y);
                }
                else { base.OnMouseDown(e); }
            }
            else { base.OnMouseDown(e); }
        }

        public class RightClickEventArgs : EventArgs
        {
            public TreeNode node;
            public int X, Y;
        }

        public event RightClickEventHandler OnItemRightClick;
        /// <summary>
        /// Coordinates are passed on unchanged in the tree's client space; with no subscriber
        /// nothing happens.
        /// </summary>
        protected void RaiseItemRightClick(TreeNode n, int x, int y)
        {
            RightClickEventArgs e = new RightClickEventArgs();
            e.node = n;
            e.X = x; e.Y = y;
            if (OnItemRightClick != null) { OnItemRightClick(this, e); }
        }

        public delegate void RightClickEventHandler(object sender, RightClickTreeView.RightClickEventArgs e);
    }
}
