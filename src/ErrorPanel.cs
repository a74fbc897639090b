using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Popup that tells why something cannot be opened; value fills the message's number (a level).
/// The static Show does nothing but log until an instance has woken.
/// </summary>
public class ErrorPanel : PopUp
{
    private static ErrorPanel Instance;

    [SerializeField] private Text messageField;

    private void Awake()
    {
        Instance = this;
    }

    public static void Show(ErrorType type, int value = 0)
    {
        Debug.Log("ErrorPanel: " + type + " " + value);
        if (Instance != null)
        {
            Instance.messageField.text = string.Format(Localizator.Get(getKey(type)), value);
            Instance.show();
        }
    }

    private static string getKey(ErrorType type)
    {
        switch (type)
        {
            case ErrorType.CarsRequired:
                return "cars_is_required";
            case ErrorType.LevelRequired:
                return "level_is_required";
            case ErrorType.LoginIsRequired:
                return "login_is_required";
            default:
                return "internet_is_required";
        }
    }
}
