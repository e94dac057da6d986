/*
 * Routes to a platform effect registered under the name passed to the base constructor. It also
 * attaches a command and a command parameter to any view, through two attached bindable properties
 * with static get and set accessors.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace ImageCapture.Services
{
    public class LongPressedEffect : RoutingEffect
    {
        /// <summary>
        /// This string must equal the platform effect's resolution group name joined with its
        /// effect name, or no platform effect is found.
        /// </summary>
        public LongPressedEffect() : base("ImageCapture.LongPressedEffect")
        {

        }

        public static ICommand GetCommand(BindableObject view) { return (ICommand)view.GetValue(CommandProperty); }

        public static void SetCommand(BindableObject view, ICommand value) { view.SetValue(CommandProperty, value); }

        public static object GetCommandParameter(BindableObject view) { return view.GetValue(CommandParameterProperty); }

        public static void SetCommandParameter(BindableObject view, object value) { view.SetValue(CommandParameterProperty, value); }


        public static readonly BindableProperty CommandProperty =
            BindableProperty.CreateAttached(
                "Command",
                typeof(ICommand),
                typeof(LongPressedEffect),
                null);

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(LongPressedEffect), null);
    }
}
