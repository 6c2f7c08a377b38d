/*
 * Builds a Windows Forms editing form at run time from an XML definition node, and writes the
 * edited values back into that node. Setting TableDef or calling CreateForm first strips earlier
 * layout attributes. It then runs a chain of sizing and positioning passes that store lcx, cx, cy,
 * x and y, in grid units of fx by fy pixels, as attributes on the nodes of the edit element; each
 * pass reads what the earlier ones wrote, so their order matters. CreateControls walks the same
 * tree and turns pages, cols, rows, groups and fields into tab pages, containers, group boxes and
 * label-plus-input pairs, recording each input in fields and its name in a ctl attribute.
 * RetrieveData uses that list and those attributes to copy every input back into a value
 * attribute, wrapping translatable text in per-language markers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Text.RegularExpressions;
using MelriNor.Xml;
using NorteTo.Helpers;
using NorteTo.Objects;

namespace NorteTo.UI {
  /// <summary>
  /// All layout state lives in attributes on the definition's nodes, so the same Node can be laid
  /// out again. CreateForm must run before RetrieveData, which depends on fields and the ctl
  /// attributes.
  /// </summary>
  public class EditGrid : UserControl {
    /// <summary>
    /// The definition node: its languages attribute, a fields list of field definitions looked up
    /// by name for titles, and the edit element that holds the layout and receives computed sizes,
    /// positions, ctl names and values.
    /// </summary>
    protected Node def;
    /// <summary>
    /// Pixel size of one grid unit horizontally and vertically; every x, y, cx, cy and lcx
    /// attribute is in these units and is multiplied by them only when controls are placed.
    /// </summary>
    protected int fx = 10, fy = 10;
    /// <summary>
    /// Input controls in creation order, with labels and browse buttons left out; RetrieveData
    /// reads values from it and the browse handlers search it by name. It is created anew on each
    /// CreateForm.
    /// </summary>
    protected System.Collections.Generic.List<Control> fields;
    /// <summary>
    /// Codes from the comma-separated languages attribute; a translatable field gets one label and
    /// one input per entry.
    /// </summary>
    protected string[] Languages;
    /// <summary>
    /// Only the article picker uses it; when it is null the article browse button does nothing.
    /// </summary>
    public NorteTo.Objects.Shop shop;

    #region ControlDesigner

    private System.ComponentModel.IContainer components;
    #endregion

    /// <summary>
    /// Pairs a displayed title with a stored value for combo box items; ToString supplies the list
    /// text and falls back to the value when the title is null.
    /// </summary>
    protected class ComboItem {
        public string Title, Value;

        public ComboItem(string title, string value) {
          this.Title = title;
          this.Value = value;
        }

        public override string ToString() {
          return Title == null ? Value : Title;
        }
      }

    public EditGrid() {
      InitializeComponent();
    }

    public EditGrid(NorteTo.Objects.Shop shop)
      : this() {
      this.shop = shop;
    }

    /// <summary>
    /// this(shop) runs first, so the shop is already set when assigning TableDef builds the form.
    /// </summary>
    public EditGrid(NorteTo.Objects.Shop shop, Node def)
      : this(shop) {
      this.TableDef = def;
    }

    public EditGrid(Node def)
      : this() {
      this.TableDef = def;
    }

    /// <summary>
    /// Assigning a non-null definition discards the current controls and builds a new form;
    /// assigning null only clears the reference and leaves the existing controls in place.
    /// </summary>
    public Node TableDef {
      get { return def; }
      set {
        def = value;
        if (def != null) {
          // The controls of an earlier definition are disposed; Dispose takes each out of Controls.
          for (int i = Controls.Count - 1; i >= 0; i--) Controls[i].Dispose();
          Controls.Clear();
          CreateForm();
        }
      }
    }

    /// <summary>
    /// Computes, for every field below parentNode, the label width lcx, the total width cx and the
    /// height cy in grid units, then aligns the label widths of sibling fields. Later passes treat
    /// these field sizes as fixed, because SizeControlCX and SizeControlCY stop at nodes that
    /// already carry cx or cy.
    /// </summary>
    protected void SizeFields(Node parentNode) {
      System.Drawing.Graphics g = CreateGraphics();
      int nbLanguages = Languages.Length;
      if (nbLanguages < 1) nbLanguages = 1;

      NodeList fieldNodes = parentNode.SelectNodes(".//field");
      for (int i = 0, fieldsCount = fieldNodes.Count; i < fieldsCount; i++) {
        Node field = fieldNodes[i];

        // The label text is the field's own title, or else the title of the definition with the
        // same name in def's fields list.
        System.Drawing.SizeF sz = g.MeasureString(field.GetText("@title", def.GetText("fields/field[@name='" + field.GetText("@name") + "']/@title")), this.Font);
        // Rounds the pixel width, divides by the unit width and adds one unit for any remainder: a
        // label 57.3 pixels wide gives 57 / 10 = 5, and since 57.3 % 10 is 7.3 it ends up as 6
        // units.
        int lcx = (int)Math.Round((double)sz.Width) / fx;
        if (sz.Width % fx > 0) lcx++;

        field.SetAttribute("lcx", lcx.ToString());

        // Width and height default to 20 and 2 units. At this point cx is the input width alone;
        // the label width is added further down.
        int cx = field.GetInt("@width", 20);
        int cy = field.GetInt("@height", 2);
        switch (field.GetText("@type")) {
          case "radio":
            cy = 2; // Combobox is 1 unit, labels are a half unit
            break;
          case "int":
            cx = 6;
            break;
        }
        // A translatable field stacks one input per language, so with three languages a 2-unit
        // field becomes 6 units tall; CreateControls divides the height back per row.
        if (field.GetText("@translatable") == "true") cy *= nbLanguages;
        field.SetAttribute("cx", cx.ToString());
        field.SetAttribute("cy", cy.ToString());
      }
      g.Dispose();

      // Fields directly inside the same container, the edit element itself included, get the widest
      // label width of them all, so their inputs line up, and that label width is added to each
      // field's input width.
      foreach (Node col in parentNode.SelectNodes(".|.//*")) {
        // For example, direct child fields with label widths 6 and 9 and input widths 20 and 6 all
        // get lcx 9, and their cx becomes 29 and 15.
        int maxLcx = 0;
        NodeList fieldList = col.SelectNodes("field");
        for (int i = 0, fieldCount = fieldList.Count; i < fieldCount; i++) {
          Node field = fieldList[i];
          maxLcx = Math.Max(maxLcx, field.GetInt("@lcx"));
        }
        if (maxLcx > 0) {
          for (int i = 0, fieldCount = fieldList.Count; i < fieldCount; i++) {
            Node field = fieldList[i];
            field.SetAttribute("lcx", maxLcx.ToString());
            field.SetAttribute("cx", (maxLcx + field.GetInt("@cx")).ToString());
          }
        }
      }
    }

    /// <summary>
    /// Returns a node's height in grid units, computed bottom-up and cached in cy. A col or page
    /// child raises cy to its own height when that is larger, because such children sit side by
    /// side or on separate tabs; every other child is stacked, so its height is added. A group adds
    /// 3 units for its frame and caption, so a group holding fields 2 and 4 units tall is 9 tall. A
    /// child with no cy and no children counts as 0.
    /// </summary>
    protected int SizeControlCY(Node node) {
      // An existing cy, such as the one SizeFields sets on every field, ends the recursion; this
      // is why CreateForm strips cy before sizing.
      if (node.GetText("@cy", "?") != "?") return node.GetInt("@cy");
      int cy = 0;
      NodeList nodes = node.SelectNodes("*");
      for (int i = 0, nodesCount = nodes.Count; i < nodesCount; i++) {
        Node child = nodes[i];
        if (child.Name == "col" || child.Name == "page")
          cy = Math.Max(cy, SizeControlCY(child));
        else
          cy += SizeControlCY(child);
      }
      if (node.Name == "group") cy += 3;
      node.SetAttribute("cy", cy.ToString());
      return cy;
    }

    /// <summary>
    /// Returns a node's width in grid units, computed bottom-up and cached in cx. Col children are
    /// placed side by side, so their widths add up; any other child counts only when it is the
    /// widest. A group adds 2 units for its frame, and a col followed by another col adds 1 unit of
    /// gap, so a row with two cols whose contents are 29 and 25 wide becomes 30 + 25 = 55.
    /// </summary>
    protected int SizeControlCX(Node node) {
      // Determine maximum width
      if (node.GetText("@cx", "?") != "?") return node.GetInt("@cx");
      int cx = 0;
      NodeList nodes = node.SelectNodes("*");
      for (int i = 0, nodesCount = nodes.Count; i < nodesCount; i++) {
        Node child = nodes[i];
        if (child.Name != "col")
          cx = Math.Max(cx, SizeControlCX(child));
        else
          cx += SizeControlCX(child);
      }
      if (node.Name == "group") cx += 2;
      if ((node.Name == "col") && (node.NextSibling != null) && (node.NextSibling.Name == "col")) cx++;
      node.SetAttribute("cx", cx.ToString());
      return cx;
    }

    /// <summary>
    /// Recurses first so each subtree is settled. Then, among each node's direct children, every
    /// field gets the largest lcx and every group and row is stretched to the widest cx, so stacked
    /// sibling groups and rows end up equally wide. Field cx is left as it is, and the contents of
    /// a widened group or row are not moved.
    /// </summary>
    protected void EqualizeChildSizes(Node node) {
      int maxCx = 0;
      int maxLcx = 0;
      // Determine maximum width
      NodeList nodes = node.SelectNodes("*");
      for (int i = 0, nodesCount = nodes.Count; i < nodesCount; i++) {
        Node child = nodes[i];
        EqualizeChildSizes(child);
        maxCx = Math.Max(maxCx, child.GetInt("@cx"));
        maxLcx = Math.Max(maxLcx, child.GetInt("@lcx"));
      }
      for (int i = 0, nodesCount = nodes.Count; i < nodesCount; i++) {
        Node child = nodes[i];
        switch (child.Name) {
          case "field":
            child.SetAttribute("lcx", maxLcx.ToString());
            break;
          case "group":
          case "row":
            child.SetAttribute("cx", maxCx.ToString());
            break;
        }
      }
    }

    /// <summary>
    /// Turns a width attribute such as "50%" into a cx that is that share of the parent's cx, using
    /// integer division: a parent 63 units wide gives 63 * 50 / 100 = 31. A parent is handled
    /// before its children, so nested percentages build on a width that is already converted. For a
    /// field, the result replaces the label-plus-input width set by SizeFields.
    /// </summary>
    protected void SizePercentageWidths(Node node) {
      foreach (Node child in node.SelectNodes("*")) {
        string width = child.GetText("@width");
        if (width.EndsWith("%")) {
          width = width.Replace("%", "");
          child.SetAttribute("cx", (child.ParentNode.GetInt("@cx") * Misc.StringToInt(width) / 100).ToString());
        }
        SizePercentageWidths(child);
      }
    }

    /// <summary>
    /// Assigns x and y relative to the parent, in grid units and in document order. Inside a group,
    /// children start at 1,2 to clear the frame and caption. A col moves the next child right by
    /// its width, a page moves nothing because each page is its own tab, and any other child moves
    /// the next one down by its height; two cols 30 and 25 wide land at x 0 and 30 on the same y.
    /// </summary>
    protected void PositionControls(Node node) {
      int left = 0, top = 0;
      if (node.Name == "group") {
        left = 1;
        top = 2;
      }

      NodeList nodes = node.SelectNodes("*");
      for (int i = 0, nodesCount = nodes.Count; i < nodesCount; i++) {
        Node child = nodes[i];
        child.SetAttribute("x", left.ToString());
        child.SetAttribute("y", top.ToString());
        PositionControls(child);
        switch (child.Name) {
          case "col":
            left += child.GetInt("@cx");
            break;
          case "page":
            break;
          default:
            top += child.GetInt("@cy");
            break;
        }
      }
    }

    /// <summary>
    /// Throws when there is no definition or no edit element. The passes run in a fixed order:
    /// fields are sized first so that the width and height passes stop at them, widths are
    /// equalized once they are known, percentages need the parent's final width, and positions need
    /// both widths and heights.
    /// </summary>
    public void CreateForm() {
      if (def == null) throw new Exception("Tabledef not initialized");
      Node form = def.SelectSingleNode("edit");
      if (form == null) throw new Exception("Tabledef doesn't contain edit element");

      Languages = def.GetText("@languages").Split(',');

      fields = new System.Collections.Generic.List<Control>();

      // Remove attributes from previous calculations
      foreach (Node gridChild in form.SelectNodes(".|.//*")) {
        // Without this, SizeControlCX and SizeControlCY would return the cached values of an
        // earlier build and ignore changes to the definition; lcx can stay because SizeFields
        // overwrites it.
        gridChild.RemoveAttribute("x");
        gridChild.RemoveAttribute("y");
        gridChild.RemoveAttribute("cx");
        gridChild.RemoveAttribute("cy");
      }
      // The root gets position 0,0 here because PositionControls only assigns positions to
      // children.
      form.SetAttribute("x", "0");
      form.SetAttribute("y", "0");

      SizeFields(form);
      SizeControlCX(form);
      EqualizeChildSizes(form);
      SizePercentageWidths(form);
      SizeControlCY(form);
      PositionControls(form);

      // When the edit element has page children, a TabControl filling this control receives one
      // tab page per page node; otherwise the controls go straight onto this control.
      if (form.SelectNodes("page").Count > 0) {
        TabControl tabControl = new TabControl();
        tabControl.Location = new System.Drawing.Point(0, 0);
        tabControl.Size = new System.Drawing.Size(Width, Height);
        tabControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.Controls.Add(tabControl);
        CreateControls(tabControl, form);
      }
      else {
        CreateControls(this, form);
      }
    }

    /// <summary>
    /// Creates controls for the direct children of parentNode inside parentControl and recurses
    /// into containers; each position and size is the grid value times fx or fy. A field node with
    /// no matching definition in def's fields list produces no controls.
    /// </summary>
    protected void CreateControls(Control parentControl, Node parentNode) {
      // Each tab page, and a form without pages, gets an anchored scrolling panel, so content
      // larger than the visible area can be scrolled.
      if ( (parentNode.Name == "page") || ((parentNode.Name == "edit") && (parentNode.SelectSingleNode("page") == null))) {
        Panel wrapper = new Panel();
        wrapper.AutoScroll = true;
        wrapper.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        wrapper.Location = new System.Drawing.Point(0, 0);
        wrapper.Size = parentControl.Size;
        parentControl.Controls.Add(wrapper);
        parentControl = wrapper;
      }
      NodeList parentChildren = parentNode.SelectNodes("*");
      for (int i = 0, parentChildrenCount = parentChildren.Count; i < parentChildrenCount; i++) {
        Node child = parentChildren[i];
        int x = child.GetInt("@x");
        int y = child.GetInt("@y");
        int cx = child.GetInt("@cx");
        int cy = child.GetInt("@cy");
        switch (child.Name) {
          case "page":
            // A page's own x, y, cx and cy are not used; its content goes into the scrolling panel
            // that the recursive call creates.
            TabPage page = new TabPage();
            page.Text = child.GetText("@title");
            CreateControls(page, child);
            parentControl.Controls.Add(page);
            break;
          case "col":
          case "row":
            ContainerControl cont = new ContainerControl();
            cont.Name = child.GetText("@name");
            cont.Location = new System.Drawing.Point(x * fx, y * fy);
            cont.Size = new System.Drawing.Size(cx * fx, cy * fy);
            CreateControls(cont, child);
            parentControl.Controls.Add(cont);
            break;
          case "group":
            GroupBox group = new GroupBox();
            group.Name = child.GetText("@name");
            group.Text = child.GetText("@title");
            group.Visible = true;

            group.Location = new System.Drawing.Point(x * fx, y * fy);
            group.Size = new System.Drawing.Size(cx * fx, cy * fy);
            CreateControls(group, child);
            parentControl.Controls.Add(group);
            break;
          case "field":
            Node fieldnode = def.SelectSingleNode("fields/field[@name='" + child.GetText("@name") + "']");
            if (fieldnode != null) {
              int lcx = child.GetInt("@lcx");
              // Only the exact text "true" makes a field read-only or translatable.
              bool enabled = !(child.GetText("@readonly") == "true");
              bool translatable = (child.GetText("@translatable") == "true") ? true : false;
              int nbLanguages = Languages.Length;
              // For a translatable field with two languages and cy 4, each language row is 2 units
              // tall and the second starts 2 units lower. A non-translatable field gets a single
              // row with no language tag, and it uses the code NL for text filtering and the
              // control name.
              if (nbLanguages < 1) nbLanguages = 1;
              if (!translatable) nbLanguages = 1;
              if (translatable) cy = cy / nbLanguages;
              string fieldname = child.GetText("@name");
              // The idx suffix keeps control names, and so the ctl lookups, distinct when the same
              // field appears more than once.
              if (child.GetText("@idx").Length > 0) fieldname += "-" + child.GetText("@idx");
              string allTexts = child.GetText("@value");
              for (int j = 0; j < nbLanguages; j++) {
                string lang = "NL";
                if (translatable && j < Languages.Length) lang = Languages[j];
                if (translatable && j > 0) y += cy;

                Label lbl = new Label();
                lbl.Name = "lbl" + fieldname;

                lbl.Visible = true;
                lbl.TextAlign = ContentAlignment.TopRight;
                lbl.Text = child.GetText("@title", fieldnode.GetText("@title"));
                if (translatable) lbl.Text = "[" + lang + "] " + lbl.Text;
                // The label sits 3 pixels below the top of its input and is lcx units wide,
                // right-aligned against the input.
                lbl.Location = new System.Drawing.Point(x * fx, y * fy + 3);
                lbl.Size = new System.Drawing.Size(lcx * fx, cy * fy);
                parentControl.Controls.Add(lbl);

                // Control names end in an underscore and the language code. RetrieveData drops the
                // last three characters to recover fieldname and reads the last two as the
                // language, so this round trip relies on two-character codes.
                string text = NorteTo.Objects.Utils.FilterLanguages(allTexts, lang);
                string name = fieldname + "_" + lang;
                // ctl stores the control name without the language on the layout node, so
                // RetrieveData can find this node again from a control.
                child.SetAttribute("ctl", fieldname);
                string type = child.GetText("@type");
                switch (type) {
                  case "radio":
                    ComboBox combobox = new ComboBox();
                    combobox.Name = name;
                    // DropDownList allows only the listed options. The option whose value equals
                    // the stored text becomes selected, and when none matches nothing is selected.
                    combobox.DropDownStyle = ComboBoxStyle.DropDownList;
                    combobox.Visible = true;
                    combobox.Enabled = enabled;
                    foreach (Node item in child.SelectNodes("option")) {
                      int index = combobox.Items.Add(new ComboItem(item.GetText("@title"), item.GetText("@value")));
                      if (item.GetText("@value") == text) combobox.SelectedIndex = index;
                    }
                    combobox.Location = new System.Drawing.Point((x + lcx) * fx, y * fy);
                    combobox.Size = new System.Drawing.Size((cx - lcx) * fx, cy * fy);
                    parentControl.Controls.Add(combobox);
                    fields.Add(combobox);
                    break;
                  case "combo":
                    ComboBox combobox2 = new ComboBox();
                    combobox2.Name = name;
                    // The editable combo keeps the stored text even when it matches no option.
                    combobox2.Text = text;
                    combobox2.DropDownStyle = ComboBoxStyle.DropDown;
                    combobox2.Visible = true;
                    combobox2.Enabled = enabled;
                    foreach (Node item in child.SelectNodes("option")) {
                      combobox2.Items.Add(new ComboItem(item.GetText("@title"), item.GetText("@value")));
                    }
                    combobox2.Location = new System.Drawing.Point((x + lcx) * fx, y * fy);
                    combobox2.Size = new System.Drawing.Size((cx - lcx) * fx, cy * fy);
                    parentControl.Controls.Add(combobox2);
                    fields.Add(combobox2);
                    break;
                  case "multiline":
                    TextBox textbox = new TextBox();
                    textbox.Name = name;
                    textbox.Text = text;
                    textbox.Multiline = true;
                    textbox.Visible = true;
                    textbox.Enabled = enabled;
                    textbox.Location = new System.Drawing.Point((x + lcx) * fx, y * fy);
                    textbox.Size = new System.Drawing.Size((cx - lcx) * fx, cy * fy);
                    parentControl.Controls.Add(textbox);
                    fields.Add(textbox);
                    break;
                  case "checkbox":
                    CheckBox checkbox = new CheckBox();
                    checkbox.Name = name;
                    checkbox.Visible = true;
                    // Only the stored text "true" checks the box.
                    checkbox.Checked = (text == "true") ? true : false;
                    checkbox.Enabled = enabled;
                    checkbox.Location = new System.Drawing.Point((x + lcx) * fx, y * fy);
                    checkbox.Size = new System.Drawing.Size((cx - lcx) * fx, cy * fy);
                    parentControl.Controls.Add(checkbox);
                    fields.Add(checkbox);
                    break;
                  case "imageselector":
                    textbox = new TextBox();
                    textbox.Name = name;
                    textbox.Text = text;
                    textbox.Multiline = false;
                    textbox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
                    textbox.AutoCompleteSource = AutoCompleteSource.FileSystem;
                    textbox.Visible = true;
                    textbox.Enabled = enabled;
                    textbox.Location = new System.Drawing.Point((x + lcx) * fx, y * fy);
                    // The input is 5 units narrower, leaving one unit of gap, a 3-unit browse
                    // button and one spare unit. With x + lcx = 10 and cx - lcx = 25, the box
                    // spans pixels 100 to 300 and the button starts at 310 and is 30 wide.
                    textbox.Size = new System.Drawing.Size((cx - lcx - 5) * fx, cy * fy);
                    parentControl.Controls.Add(textbox);
                    fields.Add(textbox);
                    Button button = new Button();
                    // The click handlers strip this three-letter prefix to find the matching input
                    // in fields.
                    button.Name = "btn" + name;
                    button.Text = "...";
                    button.Enabled = true;
                    button.Visible = true;
                    button.Location = new System.Drawing.Point((x + lcx) * fx + fx + (cx - lcx - 5) * fx, y * fy);
                    button.Size = new System.Drawing.Size(3 * fx, cy * fy);
                    button.Click += new EventHandler(this.BrowsePath_Click);
                    parentControl.Controls.Add(button);
                    break;
                  case "int":
                    textbox = new TextBox();
                    textbox.Name = name;
                    textbox.Text = text;
                    textbox.Visible = true;
                    textbox.Enabled = enabled;
                    textbox.Location = new System.Drawing.Point((x + lcx) * fx, y * fy);
                    textbox.Size = new System.Drawing.Size((cx - lcx) * fx, cy * fy);
                    parentControl.Controls.Add(textbox);
                    fields.Add(textbox);
                    break;
                  case "date":
                    string formattext = text;
                    // Stored text of at least ten characters is read as year, month and day at
                    // positions 0-3, 5-6 and 8-9, and shown as day-month-year joined by dashes;
                    // shorter text is shown unchanged.
                    if (text.Length >= 10)
                      formattext = text.Substring(8, 2) + "-" + text.Substring(5, 2) + "-" + text.Substring(0, 4);
                    textbox = new TextBox();
                    textbox.Name = name;
                    textbox.Text = formattext;
                    textbox.Visible = true;
                    textbox.Enabled = enabled;
                    textbox.Location = new System.Drawing.Point((x + lcx) * fx, y * fy);
                    textbox.Size = new System.Drawing.Size((cx - lcx) * fx, cy * fy);
                    parentControl.Controls.Add(textbox);
                    fields.Add(textbox);
                    break;
                  case "articleboids":
                    textbox = new TextBox();
                    textbox.Name = name;
                    textbox.Text = text;
                    textbox.Multiline = false;
                    textbox.Visible = true;
                    textbox.Enabled = enabled;
                    textbox.Location = new System.Drawing.Point((x + lcx) * fx, y * fy);
                    textbox.Size = new System.Drawing.Size((cx - lcx - 5) * fx, cy * fy);
                    parentControl.Controls.Add(textbox);
                    fields.Add(textbox);
                    button = new Button();
                    button.Name = "btn" + name;
                    button.Text = "...";
                    button.Enabled = true;
                    button.Visible = true;
                    button.Location = new System.Drawing.Point((x + lcx) * fx + fx + (cx - lcx - 5) * fx, y * fy);
                    button.Size = new System.Drawing.Size(3 * fx, cy * fy);
                    // Laid out like imageselector, but the button opens the article picker instead
                    // of a file dialog.
                    button.Click += new EventHandler(this.BrowseArticles_Click);
                    parentControl.Controls.Add(button);
                    break;
                  default:
                    textbox = new TextBox();
                    textbox.Name = name;
                    textbox.Text = text;
                    textbox.Visible = true;
                    textbox.Enabled = enabled;
                    textbox.Location = new System.Drawing.Point((x + lcx) * fx, y * fy);
                    textbox.Size = new System.Drawing.Size((cx - lcx) * fx, cy * fy);
                    parentControl.Controls.Add(textbox);
                    fields.Add(textbox);
                    break;
                }
              }
            }
            break;
        }
      }
    }

    /// <summary>
    /// Copies every input back into the value attribute of the layout field node whose ctl
    /// attribute names it. A translatable text field rebuilds its value from all of its language
    /// inputs on each call.
    /// </summary>
    public void RetrieveData() {
      string ctlname, lang = "";
      // Resetting these flags makes the first language input of each translatable field in this
      // pass discard the value left by the previous call before its block is appended.
      NodeList cleared = def.SelectNodes("edit//@valuecleared");
      for (int i = 0, clearedCount = cleared.Count; i < clearedCount; i++) {
        Node node = cleared[i];
        node.Value = "false";
      }
      for (int i = 0, fieldsCount = fields.Count; i < fieldsCount; i++) {
        Control control = fields[i];
        ctlname = control.Name;
        // Splits a name of the form fieldname_XX into the field part and the two-character
        // language code.
        if (ctlname.IndexOf("_") > 0) {
          lang = ctlname.Substring(ctlname.Length - 2);
          ctlname = ctlname.Substring(0, ctlname.Length - 3);
        }
        Node fieldnode = def.SelectSingleNode("edit//field[@ctl='" + ctlname + "']");
        if (fieldnode != null) {
          bool translatable = (fieldnode.GetText("@translatable") == "true") ? true : false;
          switch (fieldnode.GetText("@type")) {
            case "radio":
              ComboItem selitem = (ComboItem)((ComboBox)control).SelectedItem;
              // No selection stores an empty value.
              if (selitem != null) fieldnode.SetAttribute("value", selitem.Value); else fieldnode.SetAttribute("value", "");
              break;
            case "combo":
              ComboBox combobox = (ComboBox)control;
              fieldnode.SetAttribute("value", combobox.Text);
              break;
            case "checkbox":
              CheckBox checkbox = (CheckBox)control;
              fieldnode.SetAttribute("value", checkbox.Checked ? "true" : "false");
              break;
            case "date":
              string date = ((TextBox)control).Text;
              // Accepts day, month and year separated by dashes or slashes and stores them as
              // year-month-day with midnight appended; text that doesn't match is stored as typed.
              Match match = Regex.Match(date, @"(\d+)[\-/](\d+)[\-/](\d+)");
              if (match.Success) {
                date = match.Groups[3].Value + "-" + match.Groups[2].Value + "-" + match.Groups[1].Value + "T00:00:00";
              }
              fieldnode.SetAttribute("value", date);
              break;
            default:
              TextBox textbox = (TextBox)control;
              string text = textbox.Text;
              if (translatable) {
                // Only the first language input of the field in this pass clears the old value;
                // later ones append to what it wrote.
                if (fieldnode.GetText("@valuecleared") != "true") {
                  fieldnode.SetAttribute("valuecleared", "true");
                  fieldnode.SetAttribute("value", "");
                }
                text = fieldnode.GetText("@value");
                // Each language gets its own BLOCK wrapper, and the Replace then removes the seam
                // between adjacent wrappers, so NL "a" followed by EN "b" ends as
                // [LC{BLOCK}][LC{NL}]a[/LC{NL}][LC{EN}]b[/LC{EN}][/LC{BLOCK}].
                text += "[LC{BLOCK}][LC{" + lang + "}]" + textbox.Text + "[/LC{" + lang + "}][/LC{BLOCK}]";
                text = text.Replace("[/LC{BLOCK}][LC{BLOCK}]", "");
              }
              fieldnode.SetAttribute("value", text);
              break;
          }
        }
      }
    }

    /// <summary>
    /// Finds the input for the clicked button by dropping the btn prefix from its name, opens a
    /// file dialog at the current path and writes the chosen file back; cancelling leaves the text
    /// unchanged.
    /// </summary>
    void BrowsePath_Click(object sender, EventArgs e) {
      OpenFileDialog fileDialog = new OpenFileDialog();
      string findName = ((Button)sender).Name.Substring(3);
      TextBox textBox = null;
      foreach (Control control in fields) {
        if (control.Name == findName) {
          textBox = (TextBox)control;
          break;
        }
      }
      if (textBox == null) return;
      fileDialog.FileName = textBox.Text;
      string dir = textBox.Text;
      // The starting folder is the text before the last backslash; when there is no backslash
      // after the first character, the whole text is used.
      int pos = dir.LastIndexOf('\\');
      if (pos > 0) dir = dir.Substring(0, pos);
      fileDialog.InitialDirectory = dir;
      if (fileDialog.ShowDialog() == DialogResult.OK) {
        textBox.Text = fileDialog.FileName;
      }
      fileDialog.Dispose();
    }

    /// <summary>
    /// Opens the article picker with the input's current text and copies its ArticleBoids back on
    /// OK. The shop's database connection is opened before the picker is created and closed after
    /// it is disposed. Without a shop, nothing happens.
    /// </summary>
    void BrowseArticles_Click(object sender, EventArgs e) {
      string findName = ((Button)sender).Name.Substring(3);
      TextBox textBox = null;
      foreach (Control control in fields) {
        if (control.Name == findName) {
          textBox = (TextBox)control;
          break;
        }
      }
      if (textBox == null) return;
      if (shop != null) {
        shop.db.OpenConnection();
        PickArticles picker = new PickArticles(shop, textBox.Text);
        // Loads the icon from a manifest resource named Application.ico in the picker type's
        // assembly, scoped to that type's namespace.
        picker.Icon = new Icon(picker.GetType(), "Application.ico");
        picker.ShowInTaskbar = false;
        if (picker.ShowDialog() == DialogResult.OK) {
          textBox.Text = picker.ArticleBoids;
        }
        picker.Dispose();
        shop.db.CloseConnection();
      }
    }

    #region ControlDesigner
    /// <summary>
    /// At design time only, draws an outline and a caption so the otherwise empty control can be
    /// seen on the design surface.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e) {
      base.OnPaint(e);

      if (DesignMode) {
        Rectangle r = this.ClientRectangle;
        r.Inflate(-1, -1);  // there is some clipping, adjust slightly
        e.Graphics.DrawRectangle(System.Drawing.Pens.Black, r);
        e.Graphics.DrawString("Editgrid", Font, Brushes.Black, 2f, 2f);
      }
    }

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing) {
      // Releases the designer container created in InitializeComponent before the base class
      // disposes the control and its children.
      if (disposing) {
        if (components != null) {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Designer setup; the control scales with its font.
    /// </summary>
    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
    }
    #endregion
  }
}
