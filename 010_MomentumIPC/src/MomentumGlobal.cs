/*
 * Defines serializable base types for events and commands passed over IPC, and a factory that
 * creates events. Both base types raise PropertyChanged from their setters. Both order instances
 * only by their timestamp, newest first. Equality, hashing and the comparison operators all come
 * from that one timestamp, so two instances stamped in the same tick are equal whatever else they
 * hold. In the factory, T is both the concrete event class and its CommandResponse type.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MomentumIPC
{
	#region IPC Event Helper Classes

	/// <summary>
	/// Generic event holding a time, a type, three messages, an exception and a response of type T.
	/// The constructor sets local time, Unknown type, empty strings, a null exception and
	/// default(T).
	/// </summary>
	[Serializable]
	public class MomentumIPCEvent<T> : INotifyPropertyChanged, IComparable, IComparable<MomentumIPCEvent<T>>
	{

		public MomentumIPCEvent()
		{
			_EventTime = DateTime.Now;
			_EventType = IPCEventType.Unknown;
			_ShortMessage = string.Empty;
			_FullMessage = string.Empty;
			_FullMessageNoPHI = string.Empty;
			_Exception = null;
			_CommandResponse = default(T);
		}


		#region Event Handler

		/// <summary>
		/// The delegate's backing field is NonSerialized, so subscribers are not serialized with
		/// the event and the event is null after deserialization until something subscribes again;
		/// the null check in NotifyPropertyChanged covers that state.
		/// </summary>
		[field: NonSerialized()] public event PropertyChangedEventHandler PropertyChanged;
		protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
		{
			if (PropertyChanged == null)
				return;
			PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion


		#region Properties

		private DateTime _EventTime;
		public DateTime EventTime
		{
			get { return _EventTime; }
			set
			{
				// Setters raise PropertyChanged only when the value differs, so assigning the
				// current value again is silent.
				if (value != _EventTime)
				{
					_EventTime = value;
					NotifyPropertyChanged("EventTime");
				}
			}
		}

		private IPCEventType _EventType;
		public IPCEventType EventType
		{
			get { return _EventType; }
			set
			{
				if (value != _EventType)
				{
					_EventType = value;
					NotifyPropertyChanged("EventType");
				}
			}
		}

		private string _ShortMessage;
		public string ShortMessage
		{
			get { return _ShortMessage; }
			set
			{
				if (value != _ShortMessage)
				{
					_ShortMessage = value;
					NotifyPropertyChanged("ShortMessage");
				}
			}
		}

		private string _FullMessage;
		public string FullMessage
		{
			get { return _FullMessage; }
			set
			{
				if (value != _FullMessage)
				{
					_FullMessage = value;
					NotifyPropertyChanged("FullMessage");
				}
			}
		}

		private string _FullMessageNoPHI;
		public string FullMessageNoPHI
		{
			get { return _FullMessageNoPHI; }
			set
			{
				if (value != _FullMessageNoPHI)
				{
					_FullMessageNoPHI = value;
					NotifyPropertyChanged("FullMessageNoPHI");
				}
			}
		}

		private Exception _Exception;
		public Exception Exception
		{
			get { return _Exception; }
			set
			{
				// Exception has no overloaded !=, so this compares references: a different
				// instance with the same message still notifies.
				if (value != _Exception)
				{
					_Exception = value;
					NotifyPropertyChanged("Exception");
				}
			}
		}

		private T _CommandResponse;
		public T CommandResponse
		{
			get { return _CommandResponse; }
			// This setter has no change check, since != cannot be applied to an unconstrained T,
			// so every assignment notifies, even of the same value.
			set
			{
				_CommandResponse = value;
				NotifyPropertyChanged("CommandResponse");
			}
		}
		#endregion


		#region IComparable<MomentumIPCEvent> Members
		/// <summary>
		/// A null argument makes this instance greater; any object that is not a
		/// MomentumIPCEvent&lt;T&gt; throws ArgumentException.
		/// </summary>
		public int CompareTo(object obj)
		{
			if (obj == null)
				return 1;

			MomentumIPCEvent<T> that = obj as MomentumIPCEvent<T>;
			if (that == null)
				throw new ArgumentException("Input must be of type DispatchLogMonitorIPCMessage.", "obj");

			return CompareTo(that);
		}

		/// <summary>
		/// Negating DateTime.Compare reverses time order. With this at 10:00 and other at 10:05,
		/// DateTime.Compare gives -1 and this returns 1, so an ascending sort puts the newer event
		/// first.
		/// </summary>
		public int CompareTo(MomentumIPCEvent<T> other)
		{
			// If other is not a valid object reference, this instance is greater.
			if (other == null)
				return 1;

			// Do Time Comparison
			return (-DateTime.Compare(EventTime, other.EventTime));

		}

		/// <summary>
		/// Handles nulls on both sides: the same reference (including both null) gives 0, a null
		/// left gives -1, and a null right reaches CompareTo, which returns 1.
		/// </summary>
		public static int Compare(MomentumIPCEvent<T> left, MomentumIPCEvent<T> right)
		{
			if (((object)left) == ((object)right))
				return 0;

			if (((object)left) == null)
				return -1;

			return left.CompareTo(right);

		}

		/// <summary>
		/// Equality looks only at time, so events with the same EventTime are equal even when type,
		/// messages or response differ.
		/// </summary>
		public override bool Equals(object obj)
		{

			MomentumIPCEvent<T> that = obj as MomentumIPCEvent<T>;
			if (that == null)
				return false;

			return (CompareTo(that) == 0);
		}

		/// <summary>
		/// Hashing the ticks keeps GetHashCode consistent with Equals; changing EventTime changes
		/// the hash, so it should not change while the event sits in a hashed collection.
		/// </summary>
		public override int GetHashCode()
		{
			return EventTime.Ticks.GetHashCode();
		}

		/// <summary>
		/// Casting to object tests for null without calling this operator again recursively.
		/// </summary>
		public static bool operator ==(MomentumIPCEvent<T> left, MomentumIPCEvent<T> right)
		{
			if (((object)left) == null)
				return (((object)right) == null);

			return (left.Equals(right));
		}

		public static bool operator !=(MomentumIPCEvent<T> left, MomentumIPCEvent<T> right)
		{
			return ((left == right) == false);
		}

		/// <summary>
		/// These follow the reversed order: left &lt; right is true when left is later, e.g. left
		/// at 10:05 and right at 10:00.
		/// </summary>
		public static bool operator <(MomentumIPCEvent<T> left, MomentumIPCEvent<T> right)
		{
			return (Compare(left, right) < 0);
		}

		public static bool operator >(MomentumIPCEvent<T> left, MomentumIPCEvent<T> right)
		{
			return (Compare(left, right) > 0);
		}

		#endregion

	}
	#endregion

	#region Momentum IPC Command Helper Classes

	/// <summary>
	/// Abstract command base, with the same change notification and newest-first ordering applied
	/// to CommandTime.
	/// </summary>
	[Serializable]
	public abstract class MomentumIPCCommand : INotifyPropertyChanged, IComparable, IComparable<MomentumIPCCommand>
	{

		public MomentumIPCCommand()
		{
			// CommandTime starts at local time when the command is built. Params stays null until a
			// caller sets it.
			_TimeIssued = DateTime.Now;
			_Command = IPCCommandType.Unknown;
			_Params = null;
		}


		#region Properties
		private DateTime _TimeIssued;
		public DateTime CommandTime
		{
			get { return _TimeIssued; }
			set
			{
				if (value != _TimeIssued)
				{
					_TimeIssued = value;
					// CallerMemberName fills in "CommandTime" as the property name.
					NotifyPropertyChanged();
				}
			}
		}

		private IPCCommandType _Command;
		public IPCCommandType CommandType
		{
			get { return _Command; }
			set
			{
				if (value != _Command)
				{
					_Command = value;
					NotifyPropertyChanged();
				}
			}
		}

		private IPCCommandParams _Params;
		public IPCCommandParams Params
		{
			get { return _Params; }
			set
			{
				// Params changes are detected by reference, so assigning a new object with
				// identical content notifies, while mutating the current object does not.
				if (((object)value) != ((object)_Params))
				{
					_Params = value;
					NotifyPropertyChanged();
				}
			}
		}
		#endregion


		#region Event Handler

		[field: NonSerialized()] public event PropertyChangedEventHandler PropertyChanged;
		protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
		{
			if (PropertyChanged == null)
				return;
			PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion



		#region IComparable<MomentumIPCCommand> Members
		/// <summary>
		/// A null argument makes this instance greater; any object that is not a command throws
		/// ArgumentException.
		/// </summary>
		public int CompareTo(object obj)
		{
			if (obj == null)
				return 1;
			MomentumIPCCommand that = obj as MomentumIPCCommand;
			if (that == null)
				throw new ArgumentException("Input must be of type MomentumIPCCommand.", "obj");
			return CompareTo(that);
		}

		/// <summary>
		/// Commands of different subclasses compare only on CommandTime, so their kind plays no
		/// part in ordering.
		/// </summary>
		public int CompareTo(MomentumIPCCommand other)
		{
			// If other is not a valid object reference, this instance is greater.
			if (other == null)
				return 1;
			// Do Time Comparison
			return (-DateTime.Compare(CommandTime, other.CommandTime));
		}


		public static int Compare(MomentumIPCCommand left, MomentumIPCCommand right)
		{
			if (((object)left) == ((object)right))
				return 0;
			if (((object)left) == null)
				return -1;
			return left.CompareTo(right);
		}


		public override bool Equals(object obj)
		{
			MomentumIPCCommand that = obj as MomentumIPCCommand;
			if (((object)that) == null)
				return false;

			// Commands are equal when CommandTime matches, so two different commands issued in the
			// same tick count as equal.
			return (CompareTo(that) == 0);
		}

		/// <summary>
		/// Hashing the ticks keeps the hash consistent with the time-only Equals above.
		/// </summary>
		public override int GetHashCode()
		{
			return CommandTime.Ticks.GetHashCode();
		}

		/// <summary>
		/// Both null are equal, a null left with a non-null right is unequal, and every other case
		/// goes to Equals.
		/// </summary>
		public static bool operator ==(MomentumIPCCommand left, MomentumIPCCommand right)
		{
			if (((object)left) == null)
				return (((object)right) == ((object)null));

			return (left.Equals(right));
		}

		public static bool operator !=(MomentumIPCCommand left, MomentumIPCCommand right)
		{
			return ((left == right) == false);
		}

		public static bool operator <(MomentumIPCCommand left, MomentumIPCCommand right)
		{
			return (MomentumIPCCommand.Compare(left, right) < 0);
		}

		public static bool operator >(MomentumIPCCommand left, MomentumIPCCommand right)
		{
			return (MomentumIPCCommand.Compare(left, right) > 0);
		}
		#endregion

	}

	#endregion

	#region Momentum IPC Event Factory

	/// <summary>
	/// The constraint requires T to derive from MomentumIPCEvent&lt;T&gt; and to have a
	/// parameterless constructor, so T doubles as the event's response type.
	/// </summary>
	public static class MomentumIPCEventFactory
	{
		/// <summary>
		/// General purpose Momentum IPC Event Factory. The type 'T' indicates
		/// the expected event response type. 
		/// </summary>
		public static T Create<T>() where T : MomentumIPCEvent<T>, new()
		{

			// The branches call a subclass's CreateNewEvent with Unknown types, empty messages, a
			// null time, a null exception and a default(T) response; the final branch builds the
			// event with new T().
			T evt = default(T);

			DateTime? d = null;
			if (evt is DICOMServiceIPCEvent<T>)
				return (T)(object)DICOMServiceIPCEvent<T>.CreateNewEvent(d, IPCEventType.Unknown, DICOMEventType.Unknown, "", "", "", null, default(T));
			else if (evt is MomentumServiceIPCEvent<T>)
				return (T)(object)MomentumServiceIPCEvent<T>.CreateNewEvent(d, IPCEventType.Unknown, MomentumServiceEventType.Unknown, "", "", "", null, default(T));
			else if (evt is HL7ServiceIPCEvent<T>)
				return (T)(object)HL7ServiceIPCEvent<T>.CreateNewEvent(d, IPCEventType.Unknown, HL7ServiceEventType.Unknown, "", "", "", null, default(T));
			else
				return new T();

		}

	}

	#endregion
}
