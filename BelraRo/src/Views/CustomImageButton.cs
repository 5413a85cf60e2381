/*
 * Image button that carries a bindable integer QuestionId. Its setter ignores unchanged values, so
 * the property-changed notification fires only on real changes.
 */
using Xamarin.Forms;

namespace BelraRo.Views { public class CustomImageButton : ImageButton { public static readonly BindableProperty QuestionIdProperty = BindableProperty.Create ( propertyName: "QuestionId" , returnType: typeof ( int ) , declaringType: typeof ( CustomImageButton ) , defaultValue: null , propertyChanged: null );

		public int QuestionId
		{
			get
			{
				return ( int ) GetValue ( QuestionIdProperty );
			}
			set
			{
				if ( QuestionId == value )
					return;

				SetValue ( QuestionIdProperty , value );

				OnPropertyChanged ( "QuestionId" );
			}
		}
	} }
