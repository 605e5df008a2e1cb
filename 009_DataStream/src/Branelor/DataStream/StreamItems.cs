/*
 * StreamItems keeps InfoBase items in a dictionary keyed by ID and raises EvtState after each
 * change while Notify is on. It also writes the whole set to XML and reads it back. Add and
 * AddRange skip IDs that are already present, while the indexer setter overwrites. Read clears the
 * set, then builds a fresh T for each item and lets the item read its own XML.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Branelor.DataStream
{
	/// <summary>
	/// The new() constraint lets CopyItem and Read create items with Activator.CreateInstance.
	/// </summary>
	public class StreamItems<T> : IEnumerable<T>, IEnumerable where T : InfoBase, new()
    {
        private const string XmlElementName = "StreamItems";

        private const int XmlVersion = 1;

        private Dictionary<int, T> items;

        /// <summary>
        /// Set to true in the constructor; set it to false to stop EvtState firing during batches
        /// of changes.
        /// </summary>
        private bool notify;

        public bool Notify
		{
			get
			{
				return this.notify;
			}
			set
			{
				this.notify = value;
			}
		}

		public int Count
		{
			get
			{
				return this.Items.Count;
			}
			private set
			{
			}
		}

        private Dictionary<int, T> Items
        {
            get
            {
                return this.items;
            }
            set
            {
                this.items = value;
            }
        }

		public event Action EvtState;

		public bool Contains(int id)
		{
			return this.Items.ContainsKey(id);
		}

		/// <summary>
		/// A duplicate ID is ignored, and no event is raised for it.
		/// </summary>
		public void Add(T info)
		{
			if (!this.Items.ContainsKey(info.ID))
			{
				this.Items.Add(info.ID, info);
				if (this.Notify && this.EvtState != null)
				{
					this.EvtState();
				}
			}
		}

		/// <summary>
		/// Raises EvtState once after the loop, even if every ID was a duplicate or the list was
		/// empty.
		/// </summary>
		public void AddRange(List<T> infos)
		{
			foreach (T current in infos)
			{
				if (!this.Items.ContainsKey(current.ID))
				{
					this.Items.Add(current.ID, current);
				}
			}
			if (this.Notify && this.EvtState != null)
			{
				this.EvtState();
			}
		}

		public void Clear()
		{
			// Removes keys from a snapshot of the key list, then notifies even when the set was
			// already empty.
			foreach (int current in new List<int>(this.Items.Keys))
			{
				this.Items.Remove(current);
			}
			if (this.Notify && this.EvtState != null)
			{
				this.EvtState();
			}
		}

		public void Remove(int id)
		{
			if (this.Items.ContainsKey(id))
			{
				this.Items.Remove(id);
				if (this.Notify && this.EvtState != null)
				{
					this.EvtState();
				}
			}
		}

		public void Remove(T info)
		{
			if (this.Items.ContainsKey(info.ID))
			{
				this.Items.Remove(info.ID);
				if (this.Notify && this.EvtState != null)
				{
					this.EvtState();
				}
			}
		}

		/// <summary>
		/// Returns default(T) for an unknown id, whereas the indexer getter throws
		/// KeyNotFoundException.
		/// </summary>
		public T GetItem(int id)
		{
			if (this.Items.ContainsKey(id))
			{
				return this.Items[id];
			}
			return default(T);
		}

		public T this[int id]
		{
			get
			{
				return this.Items[id];
			}
			// Stores the value under the given id, not under value.ID, so the key and the item's
			// ID can differ.
			set
			{
				if (this.Items.ContainsKey(id))
				{
					this.Items[id] = value;
				}
				else
				{
					this.Items.Add(id, value);
				}
				if (this.Notify && this.EvtState != null)
				{
					this.EvtState();
				}
			}
		}

		public IEnumerator<T> GetEnumerator()
		{
			return this.Items.Values.GetEnumerator();
		}

		System.Collections.IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		/// <summary>
		/// Returns a new T filled through Copy from the stored item, rather than the stored
		/// instance.
		/// </summary>
		public T CopyItem(int id)
		{
			if (this.Items.ContainsKey(id))
			{
				T result = Activator.CreateInstance<T>();
				result.Copy(this.Items[id]);
				return result;
			}
			return default(T);
		}

		/// <summary>
		/// Returns the live dictionary, so changes made through it raise no EvtState.
		/// </summary>
		public Dictionary<int, T> GetItems()
		{
			return this.Items;
		}

		public List<int> GetIDs()
		{
			return new List<int>(this.Items.Keys);
		}

		/// <summary>
		/// Gives each distinct GroupID once, in first-seen order.
		/// </summary>
		public List<int> GetGroupIDs()
		{
			List<int> list = new List<int>();
			foreach (T current in this.Items.Values)
			{
				InfoBase infoBase = current;
				if (!list.Contains(infoBase.GroupID))
				{
					list.Add(infoBase.GroupID);
				}
			}
			return list;
		}

		public List<T> GetItems(int groupID)
		{
			List<T> list = new List<T>();
			foreach (T current in this.Items.Values)
			{
				if (current.GroupID == groupID)
				{
					list.Add(current);
				}
			}
			return list;
		}

		public List<int> GetIDs(int groupID)
		{
			List<int> list = new List<int>();
			foreach (T current in this.Items.Values)
			{
				if (current.GroupID == groupID)
				{
					list.Add(current.ID);
				}
			}
			return list;
		}

		public StreamItems()
		{
			this.Notify = true;
			this.Items = new Dictionary<int, T>();
		}

		public void Write(XmlWriter writer)
		{
			writer.WriteStartElement("StreamItems");
			writer.WriteAttributeString("Version", 1.ToString());
			writer.WriteStartElement("Items");
			writer.WriteAttributeString("Count", this.Items.Count.ToString());
			foreach (T current in this.Items.Values)
			{
				current.Write(writer);
			}
			writer.WriteEndElement();
			writer.WriteEndElement();
		}

		/// <summary>
		/// Moves one node forward and expects to be on the StreamItems element. A missing Version
		/// is skipped, but a non-numeric one makes int.Parse throw.
		/// </summary>
		public void Read(XmlReader reader)
		{
			reader.Read();
			reader.IsStartElement();
			if ("StreamItems" != reader.Name)
			{
				throw new FieldAccessException("File is not streamitems");
			}
			string attribute = reader.GetAttribute("Version");
			if (attribute != null)
			{
				int.Parse(attribute);
			}
			this.Items.Clear();
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "StreamItems")
				{
					break;
				}
				if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement && "Items" == reader.Name)
				{
					// The Count attribute sets how many items are read. Each T.Read moves the
					// reader through its own item, and a repeated ID makes Dictionary.Add throw.
					int num = int.Parse(reader.GetAttribute("Count"));
					for (int i = 0; i < num; i++)
					{
						T t = Activator.CreateInstance<T>();
						t.Read(reader);
						this.Items.Add(t.ID, t);
					}
				}
			}
		}
	}
}
