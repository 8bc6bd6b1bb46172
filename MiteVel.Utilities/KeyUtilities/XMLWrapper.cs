using System;
using System.IO;
using System.Linq;
using System.Xml;

namespace MiteVel.Utilities.KeyUtilities
{
    /// <summary>
    /// A cursor on an XML document. Members ending in 2 move this wrapper's cursor and return
    /// whether they could; the others that return an XMLWrapper hand out a new wrapper on the
    /// same document, so changes made through it are saved with the document. Children are
    /// matched by local name and counted from 0.
    /// </summary>
    public class XMLWrapper
    {
        private XmlDocument _document;
        private XmlElement _current;

        /// <summary>
        /// Creates a wrapper without a document; the first change creates one whose root is named Tag.
        /// </summary>
        public XMLWrapper()
        {
            Tag = "root";
            Encoding = "utf-8";
        }

        private XMLWrapper(XMLWrapper owner, XmlElement current)
        {
            _document = owner._document;
            _current = current;
            Tag = owner.Tag;
            Encoding = owner.Encoding;
            Standalone = owner.Standalone;
        }

        /// <summary>
        /// Name of the root element the next new document gets.
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// Encoding written by SaveXml, for example "utf-8".
        /// </summary>
        public string Encoding { get; set; }

        /// <summary>
        /// Whether SaveXml declares the document standalone.
        /// </summary>
        public bool Standalone { get; set; }

        /// <summary>
        /// Number of child elements of the cursor's element.
        /// </summary>
        public int NumChildren
        {
            get { return Children().Length; }
        }

        /// <summary>
        /// Drops the document; Tag, Encoding and Standalone stay.
        /// </summary>
        public void Clear()
        {
            _document = null;
            _current = null;
        }

        private void EnsureDocument()
        {
            if (_document == null)
            {
                _document = new XmlDocument();
                _current = (XmlElement)_document.AppendChild(_document.CreateElement(Tag));
            }
        }

        private XmlElement[] Children()
        {
            return _current == null ? new XmlElement[0] : _current.ChildNodes.OfType<XmlElement>().ToArray();
        }

        private XmlElement Child(string tag)
        {
            return Children().FirstOrDefault(e => e.LocalName == tag);
        }

        private XmlElement Child(int index)
        {
            XmlElement[] children = Children();
            return index >= 0 && index < children.Length ? children[index] : null;
        }

        private XMLWrapper Wrap(XmlElement element)
        {
            return element == null ? null : new XMLWrapper(this, element);
        }

        private bool MoveTo(XmlElement element)
        {
            if (element == null)
            {
                return false;
            }
            _current = element;
            return true;
        }

        #region Attributes and content

        /// <summary>
        /// Sets an attribute of the cursor's element.
        /// </summary>
        public void AddAttribute(string name, string value)
        {
            EnsureDocument();
            _current.SetAttribute(name, value ?? string.Empty);
        }

        /// <summary>
        /// Sets an attribute of the cursor's element, adding it when it is missing.
        /// </summary>
        public void UpdateAttribute(string name, string value)
        {
            AddAttribute(name, value);
        }

        /// <summary>
        /// An attribute of the cursor's element.
        /// </summary>
        /// <returns>Its value, or null when it is missing</returns>
        public string GetAttrValue(string name)
        {
            return _current != null && _current.HasAttribute(name) ? _current.GetAttribute(name) : null;
        }

        /// <summary>
        /// The text of a child of the cursor's element, by position.
        /// </summary>
        /// <returns>The text, or null when there is no such child</returns>
        public string GetChildContentByIndex(int index)
        {
            XmlElement child = Child(index);
            return child == null ? null : child.InnerText;
        }

        /// <summary>
        /// The text of the first child of the cursor's element with a tag.
        /// </summary>
        /// <returns>The text, or null when there is no such child</returns>
        public string GetChildContent(string tag)
        {
            XmlElement child = Child(tag);
            return child == null ? null : child.InnerText;
        }

        #endregion

        #region New children

        /// <summary>
        /// Appends a child to the cursor's element.
        /// </summary>
        /// <param name="tag">Its tag</param>
        /// <param name="content">Its text; may be empty</param>
        /// <returns>A wrapper on the new child</returns>
        public XMLWrapper NewChild(string tag, string content)
        {
            EnsureDocument();
            XmlElement child = _document.CreateElement(tag);
            if (!string.IsNullOrEmpty(content))
            {
                child.InnerText = content;
            }
            return Wrap((XmlElement)_current.AppendChild(child));
        }

        /// <summary>
        /// Inserts a child before the other children of the cursor's element.
        /// </summary>
        public void NewChildToFirst(string tag, string content)
        {
            XMLWrapper child = NewChild(tag, content);
            _current.PrependChild(child._current);
        }

        /// <summary>
        /// Appends a copy of another wrapper's document (its root element) to the cursor's element.
        /// </summary>
        public void AddChildTree(XMLWrapper tree)
        {
            if (tree != null && tree._document != null)
            {
                EnsureDocument();
                _current.AppendChild(_document.ImportNode(tree._document.DocumentElement, true));
            }
        }

        #endregion

        #region Cursor moves

        /// <summary>
        /// Moves the cursor to the first child with a tag.
        /// </summary>
        public bool FindChild2(string tag)
        {
            return MoveTo(Child(tag));
        }

        /// <summary>
        /// Moves the cursor to the first child.
        /// </summary>
        public bool FirstChild2()
        {
            return MoveTo(Child(0));
        }

        /// <summary>
        /// Moves the cursor to a child by position.
        /// </summary>
        public bool GetChild2(int index)
        {
            return MoveTo(Child(index));
        }

        /// <summary>
        /// Moves the cursor to the last child.
        /// </summary>
        public bool LastChild2()
        {
            return MoveTo(Children().LastOrDefault());
        }

        /// <summary>
        /// Moves the cursor to the root element.
        /// </summary>
        public bool GetRoot2()
        {
            return _document != null && MoveTo(_document.DocumentElement);
        }

        /// <summary>
        /// Moves the cursor to the first element of the document, or of the subtree of start,
        /// with a tag and an attribute value.
        /// </summary>
        /// <param name="start">Node to search under; null searches the whole document</param>
        public bool SearchForAttribute2(XmlNode start, string tag, string attrName, string attrValue)
        {
            XmlNode scope = start ?? _document;
            if (scope == null)
            {
                return false;
            }
            return MoveTo(scope.SelectNodes("descendant-or-self::*").OfType<XmlElement>()
                .FirstOrDefault(e => e.LocalName == tag && e.HasAttribute(attrName) && e.GetAttribute(attrName) == attrValue));
        }

        #endregion

        #region Wrappers on other elements

        /// <summary>
        /// A wrapper on the first child with a tag, or null.
        /// </summary>
        public XMLWrapper FindChild(string tag)
        {
            return Wrap(Child(tag));
        }

        /// <summary>
        /// A wrapper on the first element with a tag anywhere under the cursor's element, or null.
        /// </summary>
        public XMLWrapper GetChildWithTag(string tag)
        {
            return _current == null ? null : Wrap(_current.SelectNodes("descendant::*").OfType<XmlElement>().FirstOrDefault(e => e.LocalName == tag));
        }

        /// <summary>
        /// A wrapper on the first child, or null.
        /// </summary>
        public XMLWrapper FirstChild()
        {
            return Wrap(Child(0));
        }

        /// <summary>
        /// A wrapper on a child by position, or null.
        /// </summary>
        public XMLWrapper GetChild(int index)
        {
            return Wrap(Child(index));
        }

        /// <summary>
        /// A wrapper on the next sibling element of the cursor's element, or null.
        /// </summary>
        public XMLWrapper NextSibling()
        {
            XmlNode sibling = _current == null ? null : _current.NextSibling;
            while (sibling != null && !(sibling is XmlElement))
            {
                sibling = sibling.NextSibling;
            }
            return Wrap((XmlElement)sibling);
        }

        #endregion

        #region Removing

        /// <summary>
        /// Removes the cursor's element and moves the cursor to its parent.
        /// </summary>
        public void ClearCurrentChild()
        {
            ClearCurrentChild(null);
        }

        /// <summary>
        /// Removes the cursor's element and moves the cursor to its nearest ancestor with a tag,
        /// or to its parent when there is none.
        /// </summary>
        public void ClearCurrentChild(string parentTag)
        {
            XmlElement parent = _current == null ? null : _current.ParentNode as XmlElement;
            if (parent == null)
            {
                return;
            }
            parent.RemoveChild(_current);
            XmlElement ancestor = parent;
            while (ancestor != null && parentTag != null && ancestor.LocalName != parentTag)
            {
                ancestor = ancestor.ParentNode as XmlElement;
            }
            _current = ancestor ?? parent;
        }

        /// <summary>
        /// Removes the first child whose attribute has a value.
        /// </summary>
        /// <param name="index">Set to the removed child's position, counted from 1</param>
        /// <returns>True when a child was removed</returns>
        public bool DeleteChild(string attrName, string attrValue, ref int index)
        {
            XmlElement[] children = Children();
            for (int i = 0; i < children.Length; i++)
            {
                if (children[i].HasAttribute(attrName) && children[i].GetAttribute(attrName) == attrValue)
                {
                    _current.RemoveChild(children[i]);
                    index = i + 1;
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Load and save

        /// <summary>
        /// Loads a plain XML file; the cursor goes to its root.
        /// </summary>
        /// <returns>False when the file cannot be read as XML</returns>
        public bool LoadXmlFile(string path)
        {
            try
            {
                using (Stream stream = File.OpenRead(path))
                {
                    return Load(document => document.Load(stream));
                }
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Loads XML text; the cursor goes to its root.
        /// </summary>
        /// <returns>False when the text is not XML</returns>
        public bool LoadXml(string xml)
        {
            return Load(document => document.LoadXml(xml));
        }

        private bool Load(Action<XmlDocument> load)
        {
            XmlDocument document = new XmlDocument { XmlResolver = null };
            try
            {
                load(document);
            }
            catch (XmlException)
            {
                return false;
            }
            _document = document;
            _current = document.DocumentElement;
            return true;
        }

        /// <summary>
        /// Writes the whole document as plain XML, declared with Encoding and Standalone.
        /// </summary>
        /// <returns>False when it cannot be written</returns>
        public bool SaveXml(string path)
        {
            EnsureDocument();
            XmlDeclaration declaration = _document.CreateXmlDeclaration("1.0", Encoding, Standalone ? "yes" : null);
            if (_document.FirstChild is XmlDeclaration)
            {
                _document.ReplaceChild(declaration, _document.FirstChild);
            }
            else
            {
                _document.InsertBefore(declaration, _document.DocumentElement);
            }
            return Save(path);
        }

        /// <summary>
        /// Writes the whole document as plain XML, with the declaration it was loaded with.
        /// </summary>
        /// <returns>False when it cannot be written</returns>
        public bool SaveXmlForUpdate(string path)
        {
            EnsureDocument();
            return Save(path);
        }

        private bool Save(string path)
        {
            try
            {
                _document.Save(path);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Whether the drive that holds a path has room for the document.
        /// </summary>
        public bool IsRemainingSpaceEnough(string path)
        {
            EnsureDocument();
            string fullPath = Path.GetFullPath(path);
            DriveInfo drive = DriveInfo.GetDrives().Where(d => fullPath.StartsWith(d.RootDirectory.FullName, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(d => d.RootDirectory.FullName.Length).FirstOrDefault();
            return drive != null && drive.IsReady && drive.AvailableFreeSpace > System.Text.Encoding.UTF8.GetByteCount(_document.OuterXml);
        }

        #endregion
    }
}
