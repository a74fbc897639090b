/// <summary>
/// Stored by number in the "controllSettings" preference; 0 (buttons) when it was never set.
/// </summary>
public enum InputType
{
    BUTTONS = 0,
    STEERING = 1,
    GYRO = 2
}
