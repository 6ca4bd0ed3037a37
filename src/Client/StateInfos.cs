/*
 * Change-tracking state for game elements. Each setter compares the new value with the stored one
 * and calls MarkChanges only on a real change. HasChanges therefore reports whether anything
 * changed since the last AcceptChanges. Subclasses add a counter value, a container element list
 * that also notifies an observer, and a hidden-area seat colour. TurnbasedStateInfo is a plain
 * holder for turn timing with no tracking.
 */
using System;
using Ralvitra.Services.Model;

namespace Ralvitra.Client
{
	[System.Diagnostics.DebuggerStepThrough]
	public class ElementStateInfo
	{
		private bool _hasChanges;
		private Vector3 _position;
		private Vector3 _rotation;
		private byte _bottomFace;
		private int? _deckId;
		private int? _seat;
		private bool _locked;
		private bool _isVisible;
		private bool _simulatePhysics;

		public ElementStateInfo()
		{
			_position = new Vector3();
			_rotation = new Vector3();
			_hasChanges = false;
			// IsVisible is assigned through the property after _hasChanges is cleared, and false
			// becomes true, so a new instance already reports HasChanges() as true until
			// AcceptChanges is called.
			IsVisible = true;
		}

		public virtual void AcceptChanges()
		{
			_hasChanges = false;
		}

		public bool HasChanges()
		{
			return _hasChanges;
		}

		protected virtual void MarkChanges()
		{
			_hasChanges = true;
		}

		public Vector3 Position
		{
			get { return _position; }
			set
			{
				if (_position != null)
				{
					// Assigning null over a vector counts as a change. A non-null value counts
					// only when IsMatch says it differs, and null over null changes nothing.
					if (value == null || !_position.IsMatch(value))
					{
						_position = value;
						MarkChanges();
					}
				}
				else
				{
					if (value != null)
					{
						_position = value;
						MarkChanges();
					}
				}
			}
		}

		public Vector3 Rotation
		{
			get { return _rotation; }
			set
			{
				// The same null and IsMatch rules as Position apply.
				if (_rotation != null)
				{
					if (value == null || !_rotation.IsMatch(value))
					{
						_rotation = value;
						MarkChanges();
					}
				}
				else
				{
					if (value != null)
					{
						_rotation = value;
						MarkChanges();
					}
				}
			}
		}

		public byte BottomFace
		{
			get { return _bottomFace; }
			set
			{
				if (_bottomFace != value)
				{
					_bottomFace = value;
					MarkChanges();
				}

			}
		}

		public int? DeckId
		{
			get { return _deckId; }
			set
			{
				// Nullable comparison treats null against 3 as a change and null against null as
				// equal.
				if (_deckId != value)
				{
					_deckId = value;
					MarkChanges();
				}

			}
		}

		public int? Seat
		{
			get { return _seat; }
			set
			{
				if (_seat != value)
				{
					_seat = value;
					MarkChanges();
				}

			}
		}

		public bool Locked
		{
			get { return _locked; }
			set
			{
				if (_locked != value)
				{
					_locked = value;
					MarkChanges();
				}
			}
		}

		public bool IsVisible
		{
			get { return _isVisible; }
			set
			{
				if (_isVisible != value)
				{
					_isVisible = value;
					MarkChanges();
				}
			}
		}

		public bool SimulatePhysics
		{
			get { return _simulatePhysics; }
			set
			{
				if (_simulatePhysics != value)
				{
					_simulatePhysics = value;
					MarkChanges();
				}
			}
		}

		/// <summary>
		/// SimulationDeltaTime is not tracked and never marks changes.
		/// </summary>
		public float SimulationDeltaTime { get; set; }
	}

	public class CounterStateInfo : ElementStateInfo
	{
		private int _counterValue = 0;

		public int CounterValue
		{
			get { return _counterValue; }
			set
			{
				// Setting the same value returns early, so HasChanges stays as it was.
				if (_counterValue == value)
					return;

				_counterValue = value;

				MarkChanges();
			}
		}
	}

	public class ContainerStateInfo : ElementStateInfo
	{
		/// <summary>
		/// The observer is told of every tracked change, including changes to inherited properties
		/// such as Position.
		/// </summary>
		private INotificationPropertyObserver _observer;
		private int[] _elements;

		public ContainerStateInfo()
			: this(null)
		{
		}

		public ContainerStateInfo(INotificationPropertyObserver observer) 
		{
			// Elements starts as an empty array rather than null. The base constructor's change
			// runs before _observer is assigned, so the observer is not called for it.
			_elements = new int[0];
			_observer = observer;
		}

		public void SetObserver(INotificationPropertyObserver observer)
		{
			_observer = observer;
		}

		public int[] Elements
		{
			get { return _elements; }
			set
			{
				if (_elements != null)
				{
					// The same null rules as Position apply, with ArraysEqual deciding whether a
					// new array differs.
					if (value == null || !_elements.ArraysEqual(value))
					{
						_elements = value;
						MarkChanges();
					}
				}
				else
				{
					if (value != null)
					{
						_elements = value;
						MarkChanges();
					}
				}
			}
		}

		protected override void MarkChanges()
		{
			// The base call runs first, so HasChanges() is already true when the observer runs.
			base.MarkChanges();
			if (_observer != null) _observer.OnPropertyChanged();
		}
	}

	public class HiddenAreaStateInfo : ElementStateInfo
	{
		private SeatColor _seatColor;
		 
		public SeatColor SeatColor
		{
			get { return _seatColor; }
			set
			{
				// Unlike the other setters, SeatColor marks a change even when the same colour is
				// assigned.
				_seatColor = value;
				MarkChanges();
			}
		}
	}

	/// <summary>
	/// ChangeGameStatusNotification writes CurrentPlayerModificationTime on start and
	/// OnPauseTotalSeconds on resume.
	/// </summary>
	public class TurnbasedStateInfo
	{
		public int? CurrentStepIdx { get; set; }

		public SeatColor CurrentPlayerColor { get; set; }

		public DateTime CurrentPlayerModificationTime { get; set; }

		public long OnPauseTotalSeconds { get; set; }
	}
}
