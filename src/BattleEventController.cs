/*
 * Shows a battle event popup. Show swaps in the event's image and message, mutes the battle music
 * and plays the event sound. Once the clip has played, the popup scales out, music resumes and the
 * stored callback runs.
 */
using UnityEngine;
using Game.Data;
using Game.Logic;
using UnityEngine.UI;

public class BattleEventController : MonoBehaviour {

    public Vector2 DisplayPosition;

    System.Action _callback;

    void Awake() {
        gameObject.SetActive(false);
        transform.localPosition = DisplayPosition;
    }


    internal void Show(BattleEvent eve, string message, System.Action callback) {
        _callback = callback;
        transform.localScale = Vector3.one;
        GameUI.ScaleIn(gameObject);
        transform.GetComponent<Image>().sprite = AlleriaUnity.Load<Sprite>("Battle/Event/image" + (int)eve);
        transform.FindChild("txtEvent").GetComponent<Text>().text = message;
        // play event sound:
        AudioClip clip = AlleriaUnity.Load<AudioClip>("Battle/Event/sound" + (int)eve);
        BattleInstance.PlayMusic(false);
        transform.GetComponent<AudioSource>().PlayOneShot(clip);
        // The delay equals the clip length, so the callback fires only after the sound ends;
        // Invoke finds the method by its string name.
        Invoke("_endShowResult", clip.length);
    }

    private void _endShowResult() {
        GameUI.ScaleOut(gameObject, true);
        BattleInstance.PlayMusic(true);
        _callback();
    }
}
