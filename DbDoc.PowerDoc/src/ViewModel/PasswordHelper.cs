using System;
using System.Windows;
using System.Windows.Controls;

namespace DbDoc.PowerDoc.ViewModel
{
    /// <summary>
    /// Attached properties that let a PasswordBox's Password take part in data binding, which
    /// PasswordBox does not offer on its own.
    /// </summary>
    public static class PasswordHelper
    {
        // Represents the attached property used to hold the password.
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.RegisterAttached("Password", typeof(string), typeof(PasswordHelper),
                new FrameworkPropertyMetadata(String.Empty, OnPasswordPropertyChanged));

        /// <summary>
        /// Setting Attach to true hooks PasswordChanged so that typing flows back into the bound
        /// Password property.
        /// </summary>
        public static void SetAttach(DependencyObject dp, bool value)
        {
            dp.SetValue(AttachProperty, value);
        }

        public static bool GetAttach(DependencyObject dp)
        {
            return (bool)dp.GetValue(AttachProperty);
        }

        // Represents the flag used to indicate whether the password is updating.
        private static readonly DependencyProperty IsUpdatingProperty =
            DependencyProperty.RegisterAttached("IsUpdating", typeof(bool), typeof(PasswordHelper));

        // Allows you to attach to the PasswordBox PasswordChanged event.
        public static readonly DependencyProperty AttachProperty =
            DependencyProperty.RegisterAttached("Attach", typeof(bool), typeof(PasswordHelper),
                new PropertyMetadata(false, Attach));

        /// <summary>
        /// Gets the Password dependency property from a given DependencyObject.
        /// </summary>
        /// <param name="dp">The object to get the property value from.</param>
        /// <returns>The property's value.</returns>
        public static string GetPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(PasswordProperty);
        }

        /// <summary>
        /// Sets the attached Password dependency property to a given PasswordBox.
        /// </summary>
        /// <param name="dp">The PasswordBox to attach the property to.</param>
        /// <param name="value">The value to be set.</param>
        public static void SetPassword(DependencyObject dp, string value)
        {
            dp.SetValue(PasswordProperty, value);
        }

        /// <summary>
        /// Gets the IsUpdating dependency property from a given DependencyObject.
        /// </summary>
        /// <param name="dp">The object to get the property value from.</param>
        /// <returns>The property's value.</returns>
        private static bool GetIsUpdating(DependencyObject dp)
        {
            return (bool)dp.GetValue(IsUpdatingProperty);
        }

        /// <summary>
        /// Sets the IsUpdating dependency property 
        /// to a given DependencyObject.
        /// </summary>
        /// <param name="dp">The DependencyObject to set the property on.</param>
        /// <param name="value">The value of the property</param>
        private static void SetIsUpdating(DependencyObject dp, bool value)
        {
            dp.SetValue(IsUpdatingProperty, value);
        }

        /// <summary>
        /// Handles changes to the Password property.
        /// </summary>
        /// <param name="sender">
        /// The DependencyObject on which 
        /// the property has changed value.
        /// </param>
        /// <param name="e">
        /// Event data that is issued by any 
        /// event that tracks changes to the 
        /// effective property value of this property.
        /// </param>
        private static void OnPasswordPropertyChanged(
            DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The handler is detached while Password is written, so the write does not raise
            // PasswordChanged and loop back into this property.
            PasswordBox passwordBox = sender as PasswordBox;
            passwordBox.PasswordChanged -= PasswordChanged;

            // When the change came from the user typing, the box already holds the value; writing
            // it again would reset the caret.
            if (!GetIsUpdating(passwordBox))
            {
                passwordBox.Password = (string)e.NewValue;
            }
            passwordBox.PasswordChanged += PasswordChanged;
        }

        /// <summary>
        /// Attaches the specified PasswordBox to the current instance.
        /// </summary>        
        private static void Attach(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            // Parse the DependencyObject for a PasswordBox
            var passwordBox = sender as PasswordBox;

            if (passwordBox == null)
            {
                return;
            }

            // Handle old values for events and listeners
            if ((bool)e.OldValue)
            {
                passwordBox.PasswordChanged -= PasswordChanged;
            }

            // Handle new values for events and listeners
            if ((bool)e.NewValue)
            {
                passwordBox.PasswordChanged += PasswordChanged;
            }
        }

        /// <summary>
        /// Handles the PasswordChanged event of the passwordBox control.
        /// </summary>
        private static void PasswordChanged(object sender, RoutedEventArgs e)
        {
            var passwordBox = sender as PasswordBox;

            if (passwordBox != null)
            {
                // Set a flag to indicate that we're updating the password
                SetIsUpdating(passwordBox, true);

                // Pass the password to the dependency property
                SetPassword(passwordBox, passwordBox.Password);

                // Turn off the flag to indicate that we're done updating the password.
                SetIsUpdating(passwordBox, false);
            }
        }
    }
}
