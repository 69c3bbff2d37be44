/*
 * Starts the tutorial of the set TutorialType through the system manager.
 */
using UnityEngine;

public class HelperBtn : MonoBehaviour
{
    public TutorialType TutorialType;
    
    public void ShouTut()
    {
        SystemManager.instance.TutotialManager.InitTutorial(TutorialType);
    }
}
