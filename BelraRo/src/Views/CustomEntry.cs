/*
 * Extends the Forms text entry with a bindable accessory-view visibility flag and three events.
 * Each event is raised only when outside code calls its matching Execute method, and handlers
 * always receive null sender and arguments.
 */
using System;
using Xamarin.Forms;

namespace BelraRo.Views { public class CustomEntry : Entry { public event EventHandler OnItemTapped; public static readonly BindableProperty AccessoryViewVisibleProperty = BindableProperty.Create ( propertyName: "IsAccessoryViewVisible", returnType: typeof ( bool ), declaringType: typeof ( CustomEntry ), defaultValue: default ( bool ), propertyChanged: null );

		public event EventHandler EditingChanged;

		public event EventHandler Ended;

		public bool IsAccessoryViewVisible
		{
			get {
				return ( bool ) GetValue ( AccessoryViewVisibleProperty );
			}
			set {
				// Returning early on an unchanged value stops the explicit property-changed
				// notification from firing again for repeated identical sets.
				if(IsAccessoryViewVisible == value)
					return;

				SetValue ( AccessoryViewVisibleProperty , value );

				OnPropertyChanged ( "IsAccessoryViewVisible" );
			}
		}

		public void ExecuteMinusTapEvent()
		{
			// The null check skips the call when no handler is subscribed.
			if ( OnItemTapped != null )
				OnItemTapped ( null , null );
		}

		public void ExecuteEditingChanged()
		{
			if ( EditingChanged != null )
				EditingChanged ( null , null );
		}

		public void ExecuteEnded()
		{
			if ( Ended != null )
				Ended ( null , null );
		}
	} }
