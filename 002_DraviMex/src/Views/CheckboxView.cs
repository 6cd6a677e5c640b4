using System;
using Xamarin.Forms;

namespace DraviMex.Views
{
    /// <summary>
    /// A custom checkbox view built on a button that swaps its image when checked.
    /// </summary>
    public class CheckboxView : Button
    {
        bool _isEnabled = true;


        public CheckboxView()
        {
            // Setting default Images
            Image = "checkboxUnChecked.png";
            Clicked += OnClicked;
            SizeChanged += OnSizeChanged;
            // Setting Background color to Transparent
            BackgroundColor = Color.Transparent;
            //Setting Border width to Zero to make sure the control remain transparent over different background color
            BorderWidth = 0;
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Get and sets if check box is checked or not
        /// </summary>
        public bool? Checked
        {
            get
            {
                // Null means no state has been set, which is the default.
                if (GetValue(CheckedProperty) == null)
                    return null;
                else
                    return (bool)GetValue(CheckedProperty);
            }
            set
            {
                // The image swap runs only when the stored value changes, but the changed event
                // below fires on every set.
                SetValue(CheckedProperty, value);
                OnPropertyChanged("Checked");
                RaiseCheckedChanged();
            }
        }

        private static void CheckedValueChanged(BindableObject bindable, object oldValue, object newValue)
        {

            // Null and false both show the unchecked image.
            if (newValue != null && (bool)newValue == true)
                ((CheckboxView)bindable).Image = "checkboxChecked.png";
            else
                ((CheckboxView)bindable).Image = "checkboxUnChecked.png";
        }

        public event EventHandler CheckedChanged;
        void RaiseCheckedChanged()
        {
            if (this.CheckedChanged != null)
                this.CheckedChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// This shadows the base property so that disabling also dims the control; the base value
        /// is still set so taps stop.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
                // if the control is enabled then set opacity to full
                if(value == true)
                {
                    Opacity = 1;
                }
                else // if control is disable set opacity to 50 percent
                {
                    Opacity = 0.5;
                }

                // Set the Base property to True/False to stopy receiving tap
                base.IsEnabled = value;
            }
        }

        public void OnEnabled_Changed()
        {

        }

        /// <summary>
        /// Toggles through the Check box images one clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnClicked(object sender, EventArgs e)
        {

                // Goes through the Checked setter so bindings, the image and CheckedChanged all
                // update. An unset (null) box counts as unchecked, so its first tap checks it.
                this.Checked = !(Checked ?? false);
            
        }

        /// <summary>
        /// TwoWay lets a tap write the new state back to a bound source; the default is null, not
        /// false.
        /// </summary>
        public static BindableProperty CheckedProperty = BindableProperty.Create(propertyName: "Checked",
                                                                                                    returnType: typeof(bool?),
                                                                                                    declaringType: typeof(CheckboxView),
                                                                                                    defaultValue:null,
                                                                                                    defaultBindingMode:BindingMode.TwoWay,
                                                                                                    propertyChanged: CheckedValueChanged);
    }
}
