// Stand-in for ObjectListView (namespace BrightIdeasSoftware), written from the calls of
// MomentumViewer: a details ListView that shows a list of objects, one row per object and one column
// per OLVColumn (its AspectName: a property or field of the object), columns made from the objects'
// public properties when none are given; and the base of a virtual list's data source.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
	public delegate string AspectToStringConverterDelegate(object value);

	public delegate object ImageGetterDelegate(object rowObject);

	public class OLVColumn : ColumnHeader
	{
		/// <summary>
		/// The property or field of a row object that the column shows.
		/// </summary>
		public string AspectName { get; set; }
		public AspectToStringConverterDelegate AspectToStringConverter { get; set; }
		/// <summary>
		/// The row's image: an image index or key of the view's image list.
		/// </summary>
		public ImageGetterDelegate ImageGetter { get; set; }
		public bool IsVisible { get; set; } = true;

		public string GetStringValue(object rowObject)
		{
			object value = null;
			if (rowObject != null && !string.IsNullOrEmpty(AspectName))
			{
				Type type = rowObject.GetType();
				PropertyInfo property = type.GetProperty(AspectName);
				FieldInfo field = property == null ? type.GetField(AspectName) : null;
				value = property != null ? property.GetValue(rowObject, null) : field?.GetValue(rowObject);
			}
			return AspectToStringConverter != null ? AspectToStringConverter(value) : Convert.ToString(value);
		}
	}

	public class ObjectListView : ListView
	{
		IEnumerable _Objects = new object[0];
		bool _Frozen;

		public ObjectListView()
		{
			View = View.Details;
			FullRowSelect = true;
		}

		public List<OLVColumn> AllColumns { get; } = new List<OLVColumn>();

		/// <summary>
		/// While frozen, the view is not rebuilt; unfreezing shows the current objects.
		/// </summary>
		public bool Frozen
		{
			get { return _Frozen; }
			set { _Frozen = value; BuildList(); }
		}

		public int TopItemIndex
		{
			get { return TopItem == null ? -1 : TopItem.Index; }
			set { if (value >= 0 && value < Items.Count) TopItem = Items[value]; }
		}

		public virtual void SetObjects(IEnumerable objects)
		{
			_Objects = objects ?? new object[0];
			BuildList();
		}

		/// <summary>
		/// Shows the columns of AllColumns whose IsVisible is set.
		/// </summary>
		public void RebuildColumns()
		{
			BuildList();
		}

		public new void AutoResizeColumns()
		{
			AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
		}

		void BuildList()
		{
			if (_Frozen)
				return;
			List<object> objects = _Objects.Cast<object>().ToList();
			if (AllColumns.Count == 0 && objects.Count > 0)
			{
				foreach (PropertyInfo property in objects[0].GetType().GetProperties())
					AllColumns.Add(new OLVColumn { AspectName = property.Name, Text = property.Name });
			}
			BeginUpdate();
			Columns.Clear();
			Items.Clear();
			List<OLVColumn> shown = AllColumns.Where(c => c.IsVisible).ToList();
			Columns.AddRange(shown.ToArray());
			foreach (object row in objects)
			{
				var item = new ListViewItem(shown.Select(c => c.GetStringValue(row)).DefaultIfEmpty(string.Empty).ToArray()) { Tag = row };
				object image = shown.Count > 0 && shown[0].ImageGetter != null ? shown[0].ImageGetter(row) : null;
				if (image is int index)
					item.ImageIndex = index;
				else if (image is string key)
					item.ImageKey = key;
				Items.Add(item);
			}
			EndUpdate();
		}
	}

	public class FastObjectListView : ObjectListView
	{
		FastObjectListDataSource _Source;

		/// <summary>
		/// The list's data source; setting it shows its objects.
		/// </summary>
		public FastObjectListDataSource VirtualListDataSource
		{
			get { return _Source; }
			set { _Source = value; ShowSource(); }
		}

		protected void ShowSource()
		{
			if (_Source != null)
				SetObjects(Enumerable.Range(0, _Source.GetObjectCount()).Select(_Source.GetNthObject).ToList());
		}
	}

	/// <summary>
	/// With the two members MomentumViewer's lists add: a flag while rows are loaded from the
	/// log buffers, and the refresh that shows the data source again from a first row.
	/// </summary>
	public class FastDataListView : FastObjectListView
	{
		public bool IsUsingDBLogBuffers { get; set; }

		public void RefreshFilterList(int topIndex)
		{
			ShowSource();
			TopItemIndex = topIndex;
		}
	}

	/// <summary>
	/// The data source of a virtual list: the objects of a list view, by position.
	/// </summary>
	public abstract class FastObjectListDataSource
	{
		protected FastObjectListView listView;

		protected FastObjectListDataSource(FastObjectListView listView)
		{
			this.listView = listView;
		}

		public abstract object GetNthObject(int n);
		public abstract int GetObjectCount();
		public abstract int GetObjectIndex(object model);
		public abstract void PrepareCache(int from, int to);
		public abstract int SearchText(string value, int first, int last, OLVColumn column);
		public abstract void Sort(OLVColumn column, SortOrder order);
		public abstract void AddObjects(ICollection modelObjects);
		public abstract void InsertObjects(int index, ICollection modelObjects);
		public abstract void RemoveObjects(ICollection modelObjects);
		public abstract void SetObjects(IEnumerable collection);
		public abstract void UpdateObject(int index, object modelObject);
	}
}
