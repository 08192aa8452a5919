/*
 * Tracks which account is logged in and drives the account modal and the status display. Login and
 * CreateUser copy the name and PIN fields into pending attempt fields and pass them to SetupLogic.
 * The server's answer comes back through ValidateLoginResponse or ValidateUserCreation, which only
 * store it. Update reads that stored answer each frame, either promotes the attempt to the
 * logged-in user or shows a warning, and then clears the attempt. Because the account fields are
 * static, they are shared by every instance, and the saved name and PIN are read from config only
 * once per run.
 */
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public class Account : MonoBehaviour
{
	static bool _useDevServer = true;
   public static string Pin => _loggedInPin;
   public static string UserName = null;
   private static string _loggedInUser = null;
   private static string _loggedInPin = null;
   private static string _logInAttempt = null;
   private static string _logInAttemptPin = null;
   private static bool _offlineMode = false;
   private static bool _initialConfigLoadDone = false;

   public static bool IsConnected
	{
		get
		{
			// This is true only after a login or creation has succeeded and UserName still equals
			// that user. Login and CreateUser change UserName through SetUserName, so it stays
			// false from then until a success is handled.
			return _loggedInUser != null && UserName == _loggedInUser;
		}
   }

   public bool UseDevServer = true;

   /// <summary>
   /// The gate starts signaled so the first wait passes at once. Update and both validate methods
   /// each wait on it, write or read the pending result fields, and set it again, so a result write
   /// and Update's read do not overlap.
   /// </summary>
   AutoResetEvent _loginGate = new AutoResetEvent(true);
   /// <summary>
   /// A null value means no answer is pending. Update copies the answer and sets it back to null,
   /// so each answer is acted on once.
   /// </summary>
   bool? ServerValidatedOurLoginAttempt = null;
   int? ServerAccountCreationResult = null;

   public static string HomeAddress
   {
      get
      {
         // GAME_SERVER_ADDRESS points the client at another server (the stand-in on this machine).
         return System.Environment.GetEnvironmentVariable("GAME_SERVER_ADDRESS") ?? "https://game-host.example";
      }
   }

   private void OnApplicationQuit()
   {
      SettingsUiMap.Instance.IntroPanel.Panel.GetComponent<SetupLogic>().Disconnect();
   }
   void Update()
   {
      _useDevServer = UseDevServer;
      _loginGate.WaitOne();
      _loginGate.Reset();

      if (ServerValidatedOurLoginAttempt != null)
		{
			bool wasSuccess = (bool)ServerValidatedOurLoginAttempt;
         ServerValidatedOurLoginAttempt = null;

			// On failure UserName becomes empty rather than null, so the status label shows a
			// blank name and the button turns red.
			if (wasSuccess) {
            _loggedInUser = _logInAttempt;
            _loggedInPin = _logInAttemptPin;
            _offlineMode = false;
				CompleteLoginAction();
			}
			else {
				_loggedInUser = null;
				UserName = "";
				UpdateAccountDisplay();

				SettingsUiMap.Instance.AccountMap.WarningText.SetActive(true);
				SettingsUiMap.Instance.AccountMap.WarningText.GetComponent<TMPro.TextMeshProUGUI>().text = "Invalid credentials.";
			}

         _logInAttempt = null;
         _logInAttemptPin = null;
      }

      if (ServerAccountCreationResult != null)
      {
         int wasSuccess = (int)ServerAccountCreationResult;
         ServerAccountCreationResult = null;

         // The creation result codes are 1 for created, 0 for a name that already exists, and any
         // other value for an unknown error.
         if (wasSuccess == 1) { // success
            _loggedInUser = _logInAttempt;
            _logInAttempt = null;
            _loggedInPin = _logInAttemptPin;
            _logInAttemptPin = null;
            UserName = _loggedInUser;
            _offlineMode = false;
            CompleteLoginAction();
         }
         else if (wasSuccess == 0) { // account exists
            _loggedInUser = null;
            _logInAttempt = null;
            _logInAttemptPin = null;
				_loggedInPin = null;
				UserName = null;
            SettingsUiMap.Instance.AccountMap.WarningText.SetActive(true);
            SettingsUiMap.Instance.AccountMap.WarningText.GetComponent<TMPro.TextMeshProUGUI>().text = "User exists.";
         }
			else
			{
				SettingsUiMap.Instance.AccountMap.WarningText.GetComponent<TMPro.TextMeshProUGUI>().text = "Unknown login error.";
			}
      }

		_loginGate.Set();
   }

	void Awake()
	{
		// Only the first Awake loads config. A non-empty saved name replaces UserName, and a
		// non-empty saved PIN is pre-filled into the PIN field.
		if (!_initialConfigLoadDone)
		{
			var userNameAndpin = GameConfiguration.GetUserNameAndPin();
			if (userNameAndpin.Item1.Length > 0)
			{
				Account.UserName = userNameAndpin.Item1;
			}

			if (userNameAndpin.Item2.Length > 0)
			{
				SettingsUiMap.Instance.AccountMap.PinInput.GetComponent<TMPro.TMP_InputField>().text = userNameAndpin.Item2;
			}
		}
      // This is set after the first Awake whatever the config held, so later instances keep the
      // in-memory UserName.
      _initialConfigLoadDone = true;

		UpdateAccountInSettings();
		UpdateAccountDisplay();
	}

	void Start()
   {
      // On initial start, if nobody is logged in automatically pop the login
      if (_loggedInUser == null && !_offlineMode) {
         Open(false);
      }
   }

   // Opens the account modal.
   public void Open(bool displayBack)
   {
      SettingsUiMap.Instance.AccountMap.Modal.SetActive(true);
      SettingsUiMap.Instance.AccountMap.Back.SetActive(displayBack);
      SettingsUiMap.Instance.AccountMap.WarningText.SetActive(false);

      // When the modal is opened from settings, shown by the back button, the PIN is cleared. On
      // the first popup it is left alone, so a PIN pre-filled from config survives.
      if (displayBack) {
         SettingsUiMap.Instance.AccountMap.PinInput.GetComponent<TMPro.TMP_InputField>().text = string.Empty;
      }

      // The UI component for the account name gets populated from config upon opening settings. 
      // Therefore it is consistent to use the same logic here that we apply as the user updates 
      // the account name manually within the settings workflow.
      ReactToInputChangingInSettings(Account.UserName);
   }

   public void PlayOffline()
   {
		_loggedInUser = null;
      _logInAttemptPin = null;
      _logInAttempt = null;
      _loggedInPin = null;
      UserName = null;
      _offlineMode = true;
      SettingsUiMap.Instance.IntroPanel.Panel.GetComponent<SetupLogic>().Disconnect();
      // writeFile is false here, so the null UserName is not written to config.
      CompleteLoginAction(writeFile: false);
   }

   public void Login()
   {
      _logInAttempt = SettingsUiMap.Instance.AccountMap.AccountInput.GetComponent<TMPro.TMP_InputField>().text;
      _logInAttemptPin = SettingsUiMap.Instance.AccountMap.PinInput.GetComponent<TMPro.TMP_InputField>().text;
      SetUserName();
      SettingsUiMap.Instance.IntroPanel.Panel.GetComponent<SetupLogic>().CheckUser( _logInAttempt, _logInAttemptPin);
   }

   public void CreateUser()
   {
      _logInAttempt = SettingsUiMap.Instance.AccountMap.AccountInput.GetComponent<TMPro.TMP_InputField>().text;
      _logInAttemptPin = SettingsUiMap.Instance.AccountMap.PinInput.GetComponent<TMPro.TMP_InputField>().text;
      SetUserName();
      SettingsUiMap.Instance.IntroPanel.Panel.GetComponent<SetupLogic>().CreateUser( _logInAttempt, _logInAttemptPin);
   }

   public void ValidateLoginResponse(bool result)
   {
      // This only records the answer. All UI and state changes wait for the next Update.
      _loginGate.WaitOne();
      _loginGate.Reset();

      ServerValidatedOurLoginAttempt = result;

      _loginGate.Set();
   }
   public void ValidateUserCreation(int result)
   {
      _loginGate.WaitOne();
      _loginGate.Reset();

      ServerAccountCreationResult = result;

      _loginGate.Set();
   }

   private void UpdateAccountDisplay()
   {
      SettingsUiMap.Instance.AccountStatus.Name.GetComponent<TMPro.TextMeshProUGUI>().text = Account.UserName;

      var colors = SettingsUiMap.Instance.AccountStatus.UpdateButton.GetComponent<Button>().colors;
      // The button is red when nobody is logged in and green otherwise.
      colors.normalColor = (_loggedInUser == null) ? new Color32(192, 52, 55, 255) : new Color32(79, 192, 52, 255);
      SettingsUiMap.Instance.AccountStatus.UpdateButton.GetComponent<Button>().colors = colors;
	}

   private void CompleteLoginAction(bool writeFile = true)
   {
      SettingsUiMap.Instance.AccountMap.Modal.SetActive(false);
      UpdateAccountDisplay();

      // The PIN is passed to config only when RememberPin is on; otherwise an empty string is
      // passed.
      string pin = SettingsUiMap.Instance.AccountMap.RememberPin.GetComponent<Toggle>().isOn ? SettingsUiMap.Instance.AccountMap.PinInput.GetComponent<TMPro.TMP_InputField>().text : string.Empty;

      if(writeFile)
         GameConfiguration.WriteUserName(Account.UserName, pin); 
   }

   private void SetUserName()
   {
      Account.UserName = SettingsUiMap.Instance.AccountMap.AccountInput.GetComponent<TMPro.TMP_InputField>().text;
   }

   public void UpdateAccountInSettings()
   {
      SettingsUiMap.Instance.AccountMap.AccountInput.GetComponent<TMPro.TMP_InputField>().text = Account.UserName;
      ReactToInputChangingInSettings(Account.UserName);
   }

   public void ReactToInputChangingInSettings(string input)
	{
      // Login and Create are enabled only for a non-blank name that differs from the logged-in
      // user. For example, if the logged-in user is "ann", typing "ann" or spaces disables both
      // buttons, and typing "bob" enables them.
      bool haveNonLoggedInNameAlready = (string.IsNullOrWhiteSpace(input) || input == _loggedInUser) ? false : true;
      SettingsUiMap.Instance.AccountMap.Login.GetComponent<Button>().interactable = haveNonLoggedInNameAlready;
      SettingsUiMap.Instance.AccountMap.Create.GetComponent<Button>().interactable = haveNonLoggedInNameAlready;
   }
}
