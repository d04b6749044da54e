/*
 * Builds a catch-all input profile for one joystick name, mapping its first 20 analog axes and 20
 * buttons one-to-one onto generic control slots and reporting itself as not known.
 */
using System.Runtime.CompilerServices;
namespace InControl
{
	public class UnityUnknownDeviceProfile : UnityInputDeviceProfile
	{

		public UnityUnknownDeviceProfile(string joystickName)
		{
			Name = "Unknown Device";
			// An empty joystick name leaves the plain name; for example "Pad" gives "Unknown
			// Device (Pad)".
			if (joystickName != string.Empty)
			{
				Name += " (" + joystickName +")";
			}
			Meta			= string.Empty;
			Sensitivity		= 1.0f;
			LowerDeadZone	= 0.2f;
			SupportedPlatforms = null;
			JoystickNames = new string[] {
				joystickName
			};
			int i;
			InputControlMapping[] analogMappings = new InputControlMapping[20];
			// Index i picks both the source and the target, so axis 3 lands on Analog0 + 3.
			for (i = 0; i < 20; ++i) {
				analogMappings [i] = new InputControlMapping {
					Handle = "Analog " + i,
					Source = UnityInputDeviceProfile.Analog (i),
					Target = (InputControlType)(InputControlType.Analog0 + i)
				};
			}
			AnalogMappings = analogMappings;
			InputControlMapping[] buttonMappings = new InputControlMapping[20];
			for (i = 0; i < 20; ++i) {
				buttonMappings [i] = new InputControlMapping {
					Handle = "Button " + i,
					Source = UnityInputDeviceProfile.Button (i),
					Target = (InputControlType)(InputControlType.Button0 + i)
				};
			}
			ButtonMappings = buttonMappings;
		}

		public override bool IsKnown {
			get {
				return false;
			}
		}
	}
}
