/*
 * The three collections a skin file is held in: its sections (name -> properties), each
 * section's properties (name -> text value) and its images (name -> Base64 PNG text). All keep the
 * order in which entries were added, so a saved file lists them as they were read, and all look
 * names up without regard to case. A name that is not there reads as null.
 */
using System;
using System.Collections.Specialized;

namespace TelsaNex.VisualStyles
{
	internal abstract class ThemeCollection : NameObjectCollectionBase
	{
		protected ThemeCollection() : base(StringComparer.OrdinalIgnoreCase)
		{
		}

		public string[] Names
		{
			get { return BaseGetAllKeys(); }
		}

		public string GetName(int index)
		{
			return BaseGetKey(index);
		}

		public bool Contains(string name)
		{
			return BaseGet(name) != null;
		}

		public void Remove(string name)
		{
			BaseRemove(name);
		}

		public void Clear()
		{
			BaseClear();
		}
	}

	internal sealed class ThemeSectionCollection : ThemeCollection, ICloneable
	{
		public void Add(string name, ThemePropertyCollection properties)
		{
			BaseAdd(name, properties);
		}

		public ThemePropertyCollection this[string name]
		{
			get { return (ThemePropertyCollection)BaseGet(name); }
		}

		public ThemePropertyCollection this[int index]
		{
			get { return (ThemePropertyCollection)BaseGet(index); }
		}

		/// <summary>
		/// Clones every section too, so changing the copy leaves this collection as it is.
		/// </summary>
		public object Clone()
		{
			ThemeSectionCollection clone = new ThemeSectionCollection();
			for (int i = 0; i < Count; i++)
				clone.Add(GetName(i), (ThemePropertyCollection)this[i].Clone());
			return clone;
		}
	}

	/// <summary>
	/// Setting a value by name replaces the one there or adds the name at the end.
	/// </summary>
	internal class ThemeStringCollection : ThemeCollection
	{
		public void Add(string name, string value)
		{
			BaseAdd(name, value);
		}

		public string this[string name]
		{
			get { return (string)BaseGet(name); }
			set { BaseSet(name, value); }
		}

		public string this[int index]
		{
			get { return (string)BaseGet(index); }
			set { BaseSet(index, value); }
		}

		protected T CopyTo<T>(T clone) where T : ThemeStringCollection
		{
			for (int i = 0; i < Count; i++)
				clone.Add(GetName(i), this[i]);
			return clone;
		}
	}

	internal sealed class ThemePropertyCollection : ThemeStringCollection, ICloneable
	{
		public object Clone()
		{
			return CopyTo(new ThemePropertyCollection());
		}
	}

	internal sealed class ThemeBase64ImageCollection : ThemeStringCollection, ICloneable
	{
		public object Clone()
		{
			return CopyTo(new ThemeBase64ImageCollection());
		}

		/// <summary>
		/// Gives the image a new name (the old entry goes, the image moves to the end). A new name
		/// that differs only in case is taken as well, and an unknown old name does nothing.
		/// </summary>
		public void Rename(string oldName, string newName)
		{
			string data = this[oldName];
			if (data == null)
				return;

			Remove(oldName);
			this[newName] = data;
		}
	}
}
