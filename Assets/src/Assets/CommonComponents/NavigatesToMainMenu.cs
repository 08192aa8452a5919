/*
 * Base behaviour for screens that can return to the main menu. On Start it finds the GameManager
 * and then calls the Init hook. MainMenu shows a confirmation modal whose Yes button loads the
 * multiplayer scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Assets.CommonComponents
{
public abstract class NavigatesToMainMenu : MonoBehaviour
{
	protected GameManager GameManager;

	void Start ()
	{
		GameManager = FindObjectOfType<GameManager>();
		Init();
	}

  protected virtual void Init()
  {

  }
	public void MainMenu()
	{
		GameManager.UiMap.AreYouSure.Modal.SetActive(true);
		var yes = GameManager.UiMap.AreYouSure.Yes.GetComponent<Button>();
		// Removing earlier listeners stops repeated MainMenu calls from stacking handlers on the
		// shared Yes button.
		yes.onClick.RemoveAllListeners();
		yes.onClick.AddListener(() =>
		{
			GameManager.UiMap.AreYouSure.Modal.SetActive(false);

            // A networked game disconnects from the hub before the scene is loaded.
            if (global::GameManager.Info.NetworkController.IsNetworked)
                FindObjectOfType<GameHub>().Disconnect();

            SceneManager.LoadScene("multiplayer");
		});

	}
}
}
