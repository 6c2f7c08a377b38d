/*
 * Wraps System.Xml nodes in small Node, Document and NodeList objects that add XPath helpers:
 * typed getters with defaults, path creation, attribute lookup up the ancestors, sibling moves,
 * XSLT transforms and subtree merging. Node holds one XmlNode in a non-serialized field, and each
 * navigation member wraps its result in a new Node, so Equals compares the wrapped nodes rather
 * than the wrappers. Document is a Node over an XmlDocument that serializes itself as its markup.
 * Utils formats and parses the date and element text used alongside these classes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.IO;

namespace MelriNor.Xml
{
	/// <summary>
	/// Every constructor leaves an XmlDocument in node, which the casts below rely on;
	/// ISerializable restores the content that the non-serialized field would otherwise lose.
	/// </summary>
	[Serializable]
	public class Document : Node, ISerializable
	{

		public Document()
		{
			// A null XmlResolver stops loading from fetching external resources such as DTDs;
			// every other constructor chains here first.
			node = new XmlDocument { XmlResolver = null };
		}

		public Document(string xml)
		    : this()
		{
			((XmlDocument)node).LoadXml(xml);
		}

		public Document(string xml, string defaultXml)
		    : this()
		{
			// Null, empty or whitespace-only xml falls back to defaultXml; malformed non-blank xml
			// is not caught, so its XmlException reaches the caller.
			if (xml != null && xml.Trim().Length > 0)
				((XmlDocument)node).LoadXml(xml);
			else
				((XmlDocument)node).LoadXml(defaultXml);
		}

		public Document(string xml, Document defaultDocument): this()
		{
			// xml must not be null, since Length is read directly. Empty or malformed xml is
			// replaced by a reparsed copy of defaultDocument, so the two stay independent; an
			// error while loading that copy is not caught.
			if (xml.Length > 0)
			{
				try
				{
					((XmlDocument)node).LoadXml(xml);
					return;
				}
				catch (XmlException)
				{
					((XmlDocument)node).LoadXml(defaultDocument.OuterXml);
				}
			}
            else
                ((XmlDocument)node).LoadXml(defaultDocument.OuterXml);
		}

		public Document(XmlDocument document)
		    : this()
		{
			// The empty document from this() is discarded and the wrapper shares the given
			// XmlDocument, so edits through either are seen by both.
			node = document;
		}

		/// <summary>
		/// Reparses the source's InnerXml, which for a document is its whole markup, giving an
		/// independent copy.
		/// </summary>
		public Document(Document document): this ()
		{
			((XmlDocument)node).LoadXml(document.InnerXml);
		}

		protected Document(SerializationInfo info, StreamingContext context)
			: this()
		{
			// Reads back the markup GetObjectData stored under the key Document; both members must
			// use the same key.
			this.LoadXml(info.GetString("Document"));
		}

		public void LoadXml(string xml)
		{
			((XmlDocument)node).LoadXml(xml);
		}

		public void Save(string fileName)
		{
			((XmlDocument) node).Save(fileName);
		}

		public XmlText CreateTextNode(string text)
		{
			return ((XmlDocument) node).CreateTextNode(text);
		}

		public static implicit operator XmlDocument(Document doc)
		{
			return (XmlDocument)doc.node;
		}
		
		public static XmlDocument ToXmlDocument(Document doc)
		{
			return (XmlDocument)doc;
		}

		public void ImportDocument(string xml, string locationToInsert)
		{
			Document doc = new Document(xml);
			this.ImportDocument(doc, locationToInsert);
		}

		public void ImportDocument(Document doc, string locationToInsert)
		{
			Node importNode = doc.SelectSingleNode("/");
			// Selecting / returns the document node itself, which cannot be imported, so its root
			// element is used instead.
			if (importNode.NodeType == XmlNodeType.Document)
			{
				importNode = new Node(((XmlDocument)doc).DocumentElement);
			}

			// No match, or malformed XPath that SelectSingleNode turns into null, means nothing is
			// imported.
			Node insertNode = this.SelectSingleNode(locationToInsert);

			if (insertNode != null)
			{
				// ImportNode makes a deep copy owned by this document and leaves the source
				// unchanged; the implicit conversions unwrap the argument and rewrap the result.
				Node newNode = (Node)((XmlDocument)this).ImportNode(importNode, true);
				if (newNode != null)
				{
					insertNode.AppendChild(newNode);
				}
			}
		}

		public void Load(Stream inStream)
		{
			((XmlDocument)this).Load(inStream);
		}

		public void Load(string fileName)
		{
			((XmlDocument)this).Load(fileName);
		}

		public void Load(TextReader txtReader)
		{
			((XmlDocument)this).Load(txtReader);
		}

		public void Load(XmlReader reader)
		{
			((XmlDocument)this).Load(reader);
		}

		public Node Root
		{
			get
			{
				return new Node(((XmlDocument)this).SelectSingleNode("/*"));
			}
		}

		public Node ImportNode(Node node, bool deep)
		{
			return new Node(((XmlDocument)this).ImportNode(node, deep));
		}

		[SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Document", this.InnerXml);
		}
	}

	[Serializable]
	public class Node
	{
		[NonSerialized]
		private XmlNode _node;
		protected XmlNode node { get { return _node; } set { _node = value; } }

		public Node()
		{
		}

		public Node(XmlNode xmlnode)
		{
			node = xmlnode;
		}

		public string InnerText
		{
			get
			{
				return node.InnerText;
			}
			set
			{
				node.InnerText = value;
			}
		}

		public string InnerXml
		{
			get
			{
				return node.InnerXml;
			}
		}
		public string OuterXml
		{
			get
			{
				return node.OuterXml;
			}
		}
		public XmlNodeType NodeType
		{
			get
			{
				return node.NodeType;
			}
		}

		public string Name
		{
			get
			{
				return node.Name;
			}
		}

		/// <summary>
		/// Navigation members return null instead of wrapping a missing node, and each call builds
		/// a new wrapper.
		/// </summary>
		public Node ParentNode
		{
			get
			{
				if (node.ParentNode != null)
					return new Node(node.ParentNode);
				return null;
			}
		}

		public NodeList ChildNodes
		{
			get
			{
				if (node.ChildNodes != null)
					return new NodeList(node.ChildNodes);
				return null;
			}
		}

		public bool HasChildNodes
		{
			get
			{
				return node.HasChildNodes;
			}
		}

		public Node FirstChild
		{
			get
			{
				if (node.FirstChild != null)
					return new Node(node.FirstChild);
				return null;
			}
		}

		public Node LastChild
		{
			get
			{
				if (node.LastChild != null)
					return new Node(node.LastChild);
				return null;
			}
		}

		public Node this[string name]
		{
			get
			{
				XmlNode _node;

				_node = node[name];

				if (_node != null)
					return new Node(_node);
				return null;
			}
		}

		public Node NextSibling
		{
			get
			{
				if (node.NextSibling != null)
					return new Node(node.NextSibling);
				return null;
			}
		}

		/// <summary>
		/// The Document shares the owner rather than copying it; a document node has no owner, so
		/// this is null on a Document.
		/// </summary>
		public Document OwnerDocument
		{
			get
			{
				if (node.OwnerDocument != null)
					return new Document(node.OwnerDocument);
				return null;
			}
		}

		public string Prefix
		{
			get
			{
				return node.Prefix;
			}
			set
			{
				node.Prefix = value;
			}
		}

		public Node PreviousSibling
		{
			get
			{
				if (node.PreviousSibling != null)
					return new Node(node.PreviousSibling);
				return null;
			}
		}
		public string Value
		{
			get
			{
				return node.Value;
			}
			set
			{
				node.Value = value;
			}
		}

		public string Text
		{
			get
			{
				// Leaf-like nodes give their Value, an element its concatenated InnerText, and any
				// other type, such as a document node, null.
				switch (node.NodeType)
				{
					case XmlNodeType.Attribute:
					case XmlNodeType.Text:
					case XmlNodeType.CDATA:
					case XmlNodeType.ProcessingInstruction:
					case XmlNodeType.Comment:
					case XmlNodeType.Whitespace:
					case XmlNodeType.SignificantWhitespace:
					case XmlNodeType.XmlDeclaration:
					return node.Value;
					case XmlNodeType.Element:
						return node.InnerText;
				}
				return null;
			}
			set
			{
				// For an element, InnerText replaces all children with one text node; types not
				// listed ignore the assignment.
				switch (node.NodeType)
				{
					case XmlNodeType.Attribute:
					case XmlNodeType.Text:
					case XmlNodeType.CDATA:
					case XmlNodeType.ProcessingInstruction:
					case XmlNodeType.Comment:
					case XmlNodeType.Whitespace:
					case XmlNodeType.SignificantWhitespace:
					case XmlNodeType.XmlDeclaration:
						node.Value = value;
						break;
					case XmlNodeType.Element:
						node.InnerText = value;
						break;
				}
			}
		}

		/// <summary>
		/// Works on a document node or any node inside one; the new element is not attached, so the
		/// caller must append it.
		/// </summary>
		public Node CreateElement(string name)
		{
			XmlDocument doc;
			if (node.NodeType == XmlNodeType.Document)
				doc = (XmlDocument) node;
			else
				doc = node.OwnerDocument;
			if (doc == null)
				return null;		
			return new Node(doc.CreateElement(name));
		}

		public Node CreateElement(string name, string text)
		{
			Node n = CreateElement(name);
			if (n != null)
				n.Text = text;
			return n;
		}

		/// <summary>
		/// Like CreatePath, except the last segment is always appended anew, so repeated calls add
		/// siblings: for a/b on a node that already has a/b, a is reused and a second b is appended
		/// and returned.
		/// </summary>
		public Node AppendPath(string path)
		{
			string[] pathParts = path.Split("/".ToCharArray());
			Node currentNode = this;
			// path must be non-empty. A leading slash splits into an empty first part, so the
			// slash moves onto the next part and that segment is evaluated from the document root:
			// /a/b becomes empty, /a, b.
			if (path.Substring(0, 1) == "/")
			{
				pathParts[1] = "/" + pathParts[1];
			}

			for (int i = 0; i < pathParts.Length; i++)
			{
				string pathPart = pathParts[i];
				// Empty parts, from a leading, doubled or trailing slash, are skipped.
				if (pathPart.Length > 0)
				{
					// item[2] is cut to item for both lookup and creation; a part starting with a
					// bracket is kept, since IndexOf returns 0.
					if (pathPart.IndexOf('[') > 0)
					{
						//Remove index notation from path
						pathPart = pathPart.Substring(0, pathPart.IndexOf('['));
					}

					Node n = currentNode.SelectSingleNode(pathPart);

					if ((n == null) || (i == pathParts.Length - 1))
					{
						n = currentNode.CreateElement(pathPart);
						currentNode.AppendChild(n);
					}
					currentNode = n;
				}
			}
			return currentNode;
		}

		/// <summary>
		/// Walks path one segment at a time, reusing the first match of each and creating and
		/// appending any missing element, so two calls with the same path return the same node.
		/// </summary>
		public Node CreatePath(string path)
		{
			string[] pathParts = path.Split("/".ToCharArray());
			Node currentNode = this;
			if (path.Substring(0, 1) == "/")
			{
				pathParts[1] = "/" + pathParts[1];
			}
			
			for (int i = 0; i < pathParts.Length; i++)
			{
				string pathPart = pathParts[i];
				if (pathPart.Length > 0)
				{
					if (pathPart.IndexOf('[') > 0)
					{
						//Remove index notation from path
						pathPart = pathPart.Substring(0, pathPart.IndexOf('['));
					}
					
					Node n = currentNode.SelectSingleNode(pathPart);

					if (n == null)
					{
						n = currentNode.CreateElement(pathPart);
						currentNode.AppendChild(n);
					}
					currentNode = n;
				}
			}
			return currentNode;
		}

		public Node CreatePath(string path, string value)
		{
			Node n = CreatePath(path);
			n.Text = value;
			return n;
		}

		/// <summary>
		/// XPath syntax errors are reported as null, like no match; SelectNodes does not catch
		/// them.
		/// </summary>
		public Node SelectSingleNode(string xpath)
		{
			XmlNode _node;

			try
			{
				_node = node.SelectSingleNode(xpath);
			}
			catch (XPathException)
			{
				_node = null;
			}

			if (_node != null)
				return new Node(_node);
			return null;
		}

		public NodeList SelectNodes(string xpath)
		{
			XmlNodeList _node;

			_node = node.SelectNodes(xpath);

			if (_node != null)
				return new NodeList(_node);
			return null;
		}

		public string GetText(string xpath)
		{
			return this.GetText(xpath, "");
		}

		public string GetText(string xpath, string defaultText)
		{
			Node n = SelectSingleNode(xpath);
			if (n == null)
				return defaultText;
			return n.Text;
		}

		public int GetInt(string xpath)
		{
			return this.GetInt(xpath, 0);
		}

		/// <summary>
		/// defaultValue comes back both when nothing matches and when the text is not an integer,
		/// as with 12a or an empty element.
		/// </summary>
		public int GetInt(string xpath, int defaultValue)
		{
			Node n = SelectSingleNode(xpath);
			if (n == null)
			{
				return defaultValue;
			}
			int value;
			if (int.TryParse(n.Text, out value))
				return value;
			return defaultValue;
		}

		public bool GetBool(string xpath)
		{
			return this.GetBool(xpath, false);
		}

		/// <summary>
		/// The default applies only to a missing node. A found node gives true just for the text
		/// true in any letter case; any other text, empty included, gives false.
		/// </summary>
		public bool GetBool(string xpath, bool defaultValue)
		{
			Node n = SelectSingleNode(xpath);
			if (n == null)
			{
				return defaultValue;
			}
			string v = GetText(xpath);
			if (v.Length > 0 && v.ToUpper() == "TRUE")
				return true;
			return false;
		}

		public Node FindNode(string name)
		{
			Node parentNode = this;
			do
			{
				Node result = parentNode.SelectSingleNode(name);
				if (result != null)
					return result;
				parentNode = parentNode.ParentNode;
			} while (parentNode != null);
			return null;
		}

		public bool GetAttributeBool(string name)
		{
			return this.GetAttributeBool(name, false);
		}

		public bool GetAttributeBool(string name, bool useParent)
		{
			string v = GetAttribute(name, useParent);
			if (v == null)
				return false;
			if (v.ToUpper() == "TRUE")
				return true;
			return false;
		}

		/// <summary>
		/// Non-elements give null; an element lacking the attribute gives an empty string.
		/// </summary>
		public string GetAttribute(string name)
		{
			if (node.NodeType == XmlNodeType.Element)
			{
				return ((XmlElement) node).GetAttribute(name);
			}
			return null;
		}

		/// <summary>
		/// With useParent the search goes through FindNode and gives an empty string, not null,
		/// when no node has the attribute.
		/// </summary>
		public string GetAttribute(string name, bool useParent)
		{
			if (!useParent)
				return GetAttribute(name);
			else
			{
				Node n = FindNode("@" + name);
				if (n != null)
					return n.Value;
				return "";
			}
		}

		public void SetAttribute(string name, string value)
		{
			if (node.NodeType == XmlNodeType.Element)
			{
				((XmlElement)node).SetAttribute(name, value);
			}
		}

		public void SetAttribute(string xpath, string name, string value)
		{
			Node n = this.SelectSingleNode(xpath);
			if (n != null)
				n.SetAttribute(name, value);
		}

		public void RemoveAttribute(string name)
		{
			if (node.NodeType == XmlNodeType.Element)
			{
				((XmlElement)node).RemoveAttribute(name);
			}
		}

		public void RemoveAllAttributes()
		{
			if (node.NodeType == XmlNodeType.Element)
			{
				((XmlElement) node).RemoveAllAttributes();
			}
		}

		/// <summary>
		/// Missing attributes read as empty or null, TryParse fails on both, and the result is 0.
		/// </summary>
		public int GetAttributeInt(string name)
		{
			int value;
			if (int.TryParse(this.GetAttribute(name), out value))
				return value;
			return 0;
		}

		public int GetAttributeInt(string name, int defaultValue)
		{
			int value;
			if (int.TryParse(this.GetAttribute(name), out value))
				return value;
			return defaultValue;
		}

		public void SetAttributeInt(string name, int value)
		{
			if (node.NodeType == XmlNodeType.Element)
			{
				((XmlElement)node).SetAttribute(name, value.ToString());
			}
		}

		public Node InsertBefore(Node newChild, Node refChild)
		{
			this.node.InsertBefore(newChild.node, refChild.node);
			return newChild;
		}

		public Node InsertAfter(Node newChild, Node refChild)
		{
			this.node.InsertAfter(newChild.node, refChild.node);
			return newChild;
		}

		public Node AppendChild(Node newChild)
		{
			this.node.AppendChild(newChild.node);
			return newChild;
		}

		public Node AppendChild(string name)
		{
			Node newChild = CreateElement(name);
			AppendChild(newChild);
			return newChild;
		}

		public Node AppendChild(string name, string text)
		{
			Node newChild = CreateElement(name, text);
			AppendChild(newChild);
			return newChild;
		}

		public void Normalize()
		{
			this.node.Normalize();
		}

		/// <summary>
		/// Returns this node once detached, or null if it had no parent.
		/// </summary>
		public Node Remove()
		{
			XmlNode parent = this.node.ParentNode;
			if (parent != null)
			{
				parent.RemoveChild(this.node);
				return this;
			}
			return null;
		}

		public Node RemoveChild(Node child)
		{
			return new Node(this.node.RemoveChild(child.node));
		}

		public void RemoveAll()
		{
			this.node.RemoveAll();
		}

		/// <summary>
		/// Returns oldChild, now detached, not the new node.
		/// </summary>
		public Node ReplaceChild(Node newChild, Node oldChild)
		{
			this.node.ReplaceChild(newChild.node, oldChild.node);
			return oldChild;
		}

		/// <summary>
		/// The sibling is taken before removal, so with children a, b, c moving a down gives b, a,
		/// c; a last child or detached node returns false.
		/// </summary>
		public bool MoveDown()
		{
			XmlNode parentNode = node.ParentNode;
			XmlNode nextSibling = node.NextSibling;
			if ((parentNode != null) && (nextSibling != null))
			{
				parentNode.RemoveChild(node);
				parentNode.InsertAfter(node, nextSibling);
				return true;
			}
			return false;
		}

		public bool MoveUp()
		{
			XmlNode parentNode = node.ParentNode;
			XmlNode previousSibling = node.PreviousSibling;
			if ((parentNode != null) && (previousSibling != null))
			{
				parentNode.RemoveChild(node);
				parentNode.InsertBefore(node, previousSibling);
				return true;
			}
			return false;
		}

		public static implicit operator XmlNode(Node node)
		{
			return node.node;
		}

		public static XmlNode ToXmlNode(Node node)
		{
			return (XmlNode)node;
		}

		/// <summary>
		/// Each conversion from XmlNode builds a new wrapper; converting back returns the wrapped
		/// node itself.
		/// </summary>
		public static implicit operator Node(XmlNode node)
		{
			return new Node(node);
		}

		public static Node FromXmlNode(XmlNode node)
		{
			return (Node)node;
		}

		/// <summary>
		/// elementName is both the lookup XPath and the new element's name, so it must be a plain
		/// name.
		/// </summary>
		public Node SelectOrCreateElement(string elementName)
		{
			Node foundNode = this.SelectSingleNode(elementName);
			if (foundNode != null)
				return foundNode;
			foundNode = this.CreateElement(elementName);
			this.AppendChild(foundNode);
			return foundNode;
		}

		public Node SetText(string elementName, string value)
		{
			Node node = this.SelectOrCreateElement(elementName);
			if (node != null)
				node.InnerText = value;
			return node;
		}

		public Node CreateElement(string name, string text, Document d)
		{
			if (d == null)
				d = this.ToDocument();
			if (d != null)
			{
				Node child = d.CreateElement(name, text);
				if (child != null)
				{
					this.AppendChild(child);
				}
				return child;
			}
			return null;
		}

		/// <summary>
		/// Climbs ParentNode to a document node; a node outside a document tree gives null.
		/// </summary>
		public Document ToDocument()
		{
			XmlNode d = this.node;
			while (d.NodeType != XmlNodeType.Document)
			{
				d = d.ParentNode;
				if (d == null)
					break; 
			}

			if (d != null)
				return new Document((XmlDocument)d);
			return null;
		}

		/// <summary>
		/// Loads the stylesheet with document() and scripts disabled and no resolver, then runs it
		/// over this node into a string.
		/// </summary>
		public string TransformToText(string styleSheetUrl, bool removeXmlHeader)
		{
			XslCompiledTransform xslt;
			XsltSettings settings;

			xslt = new XslCompiledTransform(false);
			settings = new XsltSettings(false, false);

			xslt.Load(styleSheetUrl, settings, null);
			StringWriter sw = new StringWriter();
			xslt.Transform(this.node, null, sw);

			string result = sw.ToString();

			if (removeXmlHeader)
			{
				// The non-greedy pattern drops each <?...?> on one line, declaration and
				// processing instructions alike: <?xml version="1.0"?><r/> becomes <r/>.
				Regex r = new Regex(@"\<\?.*?\?\>");
				result = r.Replace(result, "");
			}

			sw.Flush();
			sw.Close();
			sw.Dispose();

			return result;
		}

        public Document Transform(string styleSheetUrl)
        {
            // The output is reparsed, so the stylesheet must produce well-formed XML.
            return new Document(this.TransformToText(styleSheetUrl, false));
        }

        public Node Clone()
        {
            return (Node)_node.Clone();
        }

        /// <summary>
        /// Reads Attributes directly, which is null on types such as text; AttributeExists checks
        /// the type first and returns false.
        /// </summary>
        public bool HasAttribute(string attributeName)
        {
            if (_node.Attributes.GetNamedItem(attributeName) == null)
            {
                return false;
            }
            return true;
        }

        #region Overrides

        public override string ToString()
        {
            if (_node != null)
            {
                return _node.OuterXml;
            }
            return "null";
        }

        public bool AttributeExists(string name)
        {
            if (this.node.NodeType == XmlNodeType.Element)
            {
                return ((XmlElement)this.node).HasAttribute(name);
            }
            return false;
        }



        public override bool Equals(object obj)
        {
            Node other = obj as Node;
            if (other != null)
            {
                // XmlNode keeps reference equality, so this means the same node; MergeNode relies
                // on it to compare fresh wrappers.
                return this._node.Equals(other._node);
            }
            else
            {
                return base.Equals(obj);
            }
        }

        #endregion

        /// <summary>
        /// Rebuilds each descendant's path relative to n under this node with CreatePath and copies
        /// text values onto the elements reached. Same-named siblings collapse into one element,
        /// and attributes are not copied.
        /// </summary>
        public void MergeNode(Node n)
        {
            foreach (Node k in n.SelectNodes(".//node()"))
            {
                string ancestors = "";
                if (k.NodeType != XmlNodeType.Text)
                    ancestors = k.Name;

                Node current = k;
                // For n = <r><a><b>x</b></a></r>, text x builds b/ then a/b/ and stops at r;
                // CreatePath skips the trailing empty part and returns b.
                while (current.ParentNode != null)
                {
                    current = current.ParentNode;
                    if (current.Equals(n))
                        break;
                    ancestors = current.Name + "/" + ancestors;
                }
                current = this.CreatePath(ancestors);
                if (k.NodeType == XmlNodeType.Text)
                    current.InnerText = k.Value;
            }
        }

	}

	public class NodeList : System.Collections.Generic.IEnumerable<XmlNode>
	{
		private XmlNodeList _nodeList;
		protected XmlNodeList nodeList { get { return _nodeList; } set { _nodeList = value; } }

		public NodeList(XmlNodeList nodeList)
		{
			this.nodeList = nodeList;
		}
		public int Count
		{
			get
			{
				return _nodeList.Count;
			}
		}
		public Node this[int index]
		{
			get
			{
				return new Node(_nodeList[index]);
			}
		}

		public void RemoveAll()
		{
			// Backwards, so a live list such as ChildNodes keeps the nodes still to be removed in place.
			for(int i=nodeList.Count-1; i>=0; i--)
			{
				XmlNode n = nodeList[i];
				n.ParentNode.RemoveChild(n);
			}
		}

		#region IEnumerable Members (also IEnumerable<T>)

		/// <summary>
		/// The untyped Current yields Node objects, so foreach with a Node variable works; the
		/// typed interface yields the underlying XmlNode via the implicit conversion.
		/// </summary>
		public System.Collections.IEnumerator GetEnumerator()
		{
			return new NodeListEnumerator(_nodeList);

		}
		System.Collections.Generic.IEnumerator<XmlNode> System.Collections.Generic.IEnumerable<XmlNode>.GetEnumerator()
		{
			return new NodeListEnumerator(_nodeList);
		}

		#endregion

		#region NodeListEnumerator nested class

		internal class NodeListEnumerator : System.Collections.Generic.IEnumerator<XmlNode>
		{
			private XmlNodeList _nodelist;
			private int _location = -1;

			public NodeListEnumerator(XmlNodeList nodelist)
			{
				_nodelist = nodelist;
			}

			/// <summary>
			/// Count is read on each step, so a live list that changes size is followed.
			/// </summary>
			public bool MoveNext()
			{
				_location++;
				return (_location < _nodelist.Count);
			}

			public void Reset()
			{
				_location = -1;
			}

			#region IEnumerator<XmlNode> Members

			public XmlNode Current
			{
				get
				{
					if (_location < 0 || _location > _nodelist.Count)
						throw new ArgumentException("The NodeList enumerator is either before the first or after the last element");
					return new Node(_nodelist.Item(_location));
				}
			}

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}
			protected virtual void Dispose(bool disposing)
			{
				if (disposing)
				{
					Reset();
				}
			}

			#endregion

			#region IEnumerator Members

			object System.Collections.IEnumerator.Current
			{
				get
				{
					if (_location < 0 || _location > _nodelist.Count)
						throw new ArgumentException("The NodeList enumerator is either before the first or after the last element");
					return new Node(_nodelist.Item(_location));
				}
			}

			#endregion
		}
        #endregion
    }

    public static class Utils
    {
        public static string DateTimeToXmlDate(DateTime dt)
        {
            // Zero-pads each part, so month 3 gives 03 and year 5 gives 0005; no fraction or time
            // zone is written.
            return dt.Year.ToString().PadLeft(4, '0') + "-" + dt.Month.ToString().PadLeft(2, '0') + "-" + dt.Day.ToString().PadLeft(2, '0') +
                "T" + dt.Hour.ToString().PadLeft(2, '0') + ":" + dt.Minute.ToString().PadLeft(2, '0') + ":" + dt.Second.ToString().PadLeft(2, '0');
        }

        public static DateTime? XmlDateToNullableDateTime(string xml)
        {
			if (xml.Length == 0)
			    return null;
			return XmlDateToDateTime(xml);
        }

		/// <summary>
		/// Parses by fixed positions, not separators: eight characters as yyyyMMdd, ten or more as
		/// yyyy?MM?dd, with time parts at 11, 14 and 17 when long enough; nine characters keep the
		/// defaults.
		/// </summary>
		public static DateTime XmlDateToDateTime(string xml)
		{
			int year = 2000;
			int month = 1;
			int day = 1;
			int hour = 0;
			int minute = 0;
			int second = 0;

			xml = xml.Replace(" t", " ");
			if (xml.Length == 8)
			{
				int.TryParse(xml.Substring(0, 4), out year);
				int.TryParse(xml.Substring(4, 2), out month);
				int.TryParse(xml.Substring(6, 2), out day);
			}
			if (xml.Length >= 10)
			{
				int.TryParse(xml.Substring(0, 4), out year);
				int.TryParse(xml.Substring(5, 2), out month);
				int.TryParse(xml.Substring(8, 2), out day);
			}

			if (xml.Length >= 13) int.TryParse(xml.Substring(11, 2), out hour);
			if (xml.Length >= 16) int.TryParse(xml.Substring(14, 2), out minute);
			if (xml.Length >= 19) int.TryParse(xml.Substring(17, 2), out second);
			// A failed TryParse leaves 0, and a year of 0 gives a fixed fallback; a month or day
			// of 0 reaches the DateTime constructor, which throws.
			if (year == 0)
			{
				return new DateTime(1980, 1, 1, 0, 0, 0);
			}
			return new DateTime(year, month, day, hour, minute, second);
		}

        public static string EncodeValue(string value)
        {
            // Ampersands go first; done later, the & of &lt; would become &amp;lt;.
            value = value.Replace("&", "&amp;");
            value = value.Replace("<", "&lt;");
            value = value.Replace(">", "&gt;");
            value = value.Replace("'", "&apos;");
            value = value.Replace("\"", "&quot;");
            return value;
        }

        public static string DecodeValue(string value)
        {
            // "&amp;" is replaced last so an ampersand it gives back starts no entity again.
            value = value.Replace("&lt;", "<");
            value = value.Replace("&gt;", ">");
            value = value.Replace("&apos;", "'");
            value = value.Replace("&quot;", "\"");
            value = value.Replace("&amp;", "&");
            return value;
        }

        public static string OptionalTaggedXmlValue(string tag, object value)
        {
            // null leaves the element out, while TaggedXmlValue writes an empty one.
            if (value != null)
                return TaggedXmlValue(tag, value, true);
            return "";
        }

        public static string TaggedXmlValue(string tag, object value)
        {
            return TaggedXmlValue(tag, value, true);
        }

        public static string TaggedXmlValue(string tag, object value, bool encodeValue)
        {
            string result;
            DateTime dt;
            if (value == null)
            {
                value = "";
            }

            // Booleans become lowercase. Decimal and double use the current culture then swap
            // comma for dot, so 1,5 becomes 1.5; float falls to plain ToString.
            switch (Type.GetTypeCode(value.GetType()))
            {
                case TypeCode.Boolean:
                    result = ((bool)value) ? "true" : "false";
                    break;
                case TypeCode.Decimal:
                case TypeCode.Double:
                    result = value.ToString().Replace(',', '.');
                    break;
                case TypeCode.DateTime:
                    dt = (DateTime)value;
                    result = dt.Year.ToString("0000") + "-" + dt.Month.ToString("00") + "-" + dt.Day.ToString("00") +
                        "T" + dt.Hour.ToString("00") + ":" + dt.Minute.ToString("00") + ":" + dt.Second.ToString("00");
                    break;
                default:
                    result = value.ToString();
                    break;
            }
            // The tag is never escaped; with encodeValue false the value is inserted raw.
            if (encodeValue)
            	return "<" + tag + ">" + EncodeValue(result) + "</" + tag + ">";
			return "<" + tag + ">" + result + "</" + tag + ">";
        }
    }	
}
