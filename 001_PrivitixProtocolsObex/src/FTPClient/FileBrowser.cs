using System;
using System.IO;
using System.Collections;
using System.Globalization;
using System.Xml;

namespace Privitix.Protocols.Obex.FTPClient
{
	internal delegate void CleanUpHandler();
	/// <summary>
	/// A file or folder entry.
	/// </summary>
	public class FileFolder
	{
		private string m_name = "";
		/// <summary>
		/// -1 means the listing gave no size or the size did not parse.
		/// </summary>
		private long m_size = -1;
		private DateTime m_created = DateTime.MinValue;
		private DateTime m_accessed = DateTime.MinValue;
		private DateTime m_modified = DateTime.MinValue;
		private Boolean m_isfolder = false;

		/// <summary>
		/// Name of file.
		/// </summary>
		public string Name
		{
			get { return m_name; }
		}

		/// <summary>
		/// Size of file.
		/// </summary>
		public long FileSize
		{
			get { return m_size; }
		}

		/// <summary>
		/// File created.
		/// </summary>
		public DateTime FileCreated
		{
			get { return m_created; }
		}

		/// <summary>
		/// File accessed.
		/// </summary>
		public DateTime FileAccessed
		{
			get { return m_accessed; }
		}

		/// <summary>
		/// File modified.
		/// </summary>
		public DateTime FileModified
		{
			get { return m_modified; }
		}

		/// <summary>
		/// Is folder.
		/// </summary>
		public Boolean IsFolder
		{
			get { return m_isfolder; }
		}

		/// <summary>
		/// Builds an entry from one listing element; the element name "folder" marks a folder,
		/// anything else a file.
		/// </summary>
		internal FileFolder(XmlNode nodeData)
		{
			try
			{
				if (nodeData.Attributes["name"] != null) m_name = nodeData.Attributes["name"].Value;
				if (nodeData.Attributes["size"] != null)
				{
					try
					{
						m_size = Convert.ToInt64(nodeData.Attributes["size"].Value);
					}
					catch
					{
						m_size = -1;
					}
				}
				m_isfolder = nodeData.Name.Equals("folder");
				// Times are accepted with or without a trailing Z, for example 20240102T030405Z;
				// unparsable values fall back to DateTime.MinValue.
				String[] sFormats = {"yyyyMMddTHHmmssZ", "yyyyMMddTHHmmss"}; 
				// Modified and accessed times are read only when a created attribute is present;
				// otherwise all three stay at DateTime.MinValue.
				if (nodeData.Attributes["created"] != null)
				{
					try
					{
						if (nodeData.Attributes["created"] != null) m_created = DateTime.ParseExact(nodeData.Attributes["created"].Value, sFormats, (IFormatProvider)System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault);
					}
					catch
					{
						m_created = DateTime.MinValue;
					}
					try
					{
						if (nodeData.Attributes["modified"] != null) m_modified = DateTime.ParseExact(nodeData.Attributes["modified"].Value, sFormats, (IFormatProvider)System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault);
					}
					catch
					{
						m_modified = DateTime.MinValue;
					}
					try
					{
						if (nodeData.Attributes["accessed"] != null) m_accessed = DateTime.ParseExact(nodeData.Attributes["accessed"].Value, sFormats, (IFormatProvider)System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault);
					}
					catch
					{
						m_accessed = DateTime.MinValue;
					}
				}
			}
			catch
			{
				throw;
			}
		}
	}

	/// <summary>
	/// List of file and folder entries.
	/// </summary>
	public class FileFolderList
	{
		private ArrayList m_arrayListFileFolderList = null;

		public FileFolderList()
		{
			m_arrayListFileFolderList = new ArrayList();
		}

		public FileFolder this[int index]
		{
			get
			{
				// Out-of-range indexes throw IndexOutOfRangeException rather than the
				// ArgumentOutOfRangeException ArrayList would raise.
				if (index >= 0 && index < m_arrayListFileFolderList.Count)
				{
					return ((FileFolder)m_arrayListFileFolderList[index]);
				}
				else
				{
					throw new IndexOutOfRangeException();
				}
			}
		}

		/// <summary>
		/// Get count.
		/// </summary>
		public int Count
		{
			get { return m_arrayListFileFolderList.Count; }
		}

		/// <summary>
		/// Convert to array.
		/// </summary>
		public FileFolder[] ToArray()
		{
			return ((FileFolder[])m_arrayListFileFolderList.ToArray(typeof(FileFolder)));
		}

		internal void Add(FileFolder value)
		{
			m_arrayListFileFolderList.Add(value);
		}

		internal void Clear()
		{
			m_arrayListFileFolderList.Clear();
		}
	}
}
