// Stand-in for FormsPinView.Core: PinView is an Entry; a full PIN goes to the validator, then the success or error command runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace FormsPinView.Core
{
    public class PinView : Entry
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(PinView), Color.Default);

        public static readonly BindableProperty RippleColorProperty = BindableProperty.Create(nameof(RippleColor), typeof(Color), typeof(PinView), Color.Default);

        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(PinView), Color.Default);

        public static readonly BindableProperty ClearAfterSuccessProperty = BindableProperty.Create(nameof(ClearAfterSuccess), typeof(bool), typeof(PinView));

        public static readonly BindableProperty PinLengthProperty = BindableProperty.Create(nameof(PinLength), typeof(int), typeof(PinView), 4);

        public static readonly BindableProperty ErrorCommandProperty = BindableProperty.Create(nameof(ErrorCommand), typeof(ICommand), typeof(PinView));

        public static readonly BindableProperty SuccessCommandProperty = BindableProperty.Create(nameof(SuccessCommand), typeof(ICommand), typeof(PinView));

        public static readonly BindableProperty ValidatorProperty = BindableProperty.Create(nameof(Validator), typeof(Func<IList<char>, bool>), typeof(PinView));

        /// <summary>
        /// PinView here is a plain Entry typed with the keyboard, unlike the library's control,
        /// which draws PIN dots and its own number pad.
        /// </summary>
        public PinView()
        {
            TextChanged += (sender, e) =>
            {
                if ((Text ?? string.Empty).Length < PinLength)
                {
                    return;
                }
                var valid = Validator?.Invoke(Text.Substring(0, PinLength).ToList()) == true;
                (valid ? SuccessCommand : ErrorCommand)?.Execute(null);
                if (!valid || ClearAfterSuccess)
                {
                    Text = string.Empty;
                }
            };
        }

        /// <summary>
        /// BorderColor, RippleColor and Color are only stored in this stub, and nothing draws with
        /// them.
        /// </summary>
        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public Color RippleColor
        {
            get => (Color)GetValue(RippleColorProperty);
            set => SetValue(RippleColorProperty, value);
        }

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public bool ClearAfterSuccess
        {
            get => (bool)GetValue(ClearAfterSuccessProperty);
            set => SetValue(ClearAfterSuccessProperty, value);
        }

        public int PinLength
        {
            get => (int)GetValue(PinLengthProperty);
            set => SetValue(PinLengthProperty, value);
        }

        public ICommand ErrorCommand
        {
            get => (ICommand)GetValue(ErrorCommandProperty);
            set => SetValue(ErrorCommandProperty, value);
        }

        public ICommand SuccessCommand
        {
            get => (ICommand)GetValue(SuccessCommandProperty);
            set => SetValue(SuccessCommandProperty, value);
        }

        public Func<IList<char>, bool> Validator
        {
            get => (Func<IList<char>, bool>)GetValue(ValidatorProperty);
            set => SetValue(ValidatorProperty, value);
        }
    }
}
