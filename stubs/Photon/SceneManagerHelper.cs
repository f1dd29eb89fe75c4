// Stand-in for Photon PUN classic's SceneManagerHelper: the name of the scene the engine has active.
using UnityEngine.SceneManagement;

public class SceneManagerHelper
{
    public static string ActiveSceneName { get { return SceneManager.GetActiveScene().name; } }
}
