// Stand-in for the NullableDateTimePicker control, written from the calls of MomentumViewer: a
// DateTimePicker whose value can be null (no date), shown blank until a date is picked.
using System;
using System.Windows.Forms;

namespace ProjectMentor.Windows.Controls
{
	public class NullableDateTimePicker : DateTimePicker
	{
		bool _IsNull;
		DateTimePickerFormat _Format = DateTimePickerFormat.Long;
		string _CustomFormat;

		/// <summary>
		/// The date, or null when none is set; setting null blanks the text.
		/// </summary>
		public new object Value
		{
			get { return _IsNull ? null : (object)base.Value; }
			set
			{
				_IsNull = value == null;
				if (!_IsNull)
					base.Value = (DateTime)value;
				ApplyFormat();
			}
		}

		public new DateTimePickerFormat Format
		{
			get { return _Format; }
			set { _Format = value; ApplyFormat(); }
		}

		public new string CustomFormat
		{
			get { return _CustomFormat; }
			set { _CustomFormat = value; ApplyFormat(); }
		}

		/// <summary>
		/// Clears the date: the value becomes null.
		/// </summary>
		public override void ResetText()
		{
			Value = null;
		}

		protected override void OnValueChanged(EventArgs e)
		{
			_IsNull = false;
			ApplyFormat();
			base.OnValueChanged(e);
		}

		/// <summary>
		/// A null value shows as a blank custom format; a date in the chosen format.
		/// </summary>
		void ApplyFormat()
		{
			base.Format = _IsNull ? DateTimePickerFormat.Custom : _Format;
			base.CustomFormat = _IsNull ? " " : _CustomFormat;
		}
	}
}
