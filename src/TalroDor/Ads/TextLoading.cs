/*
 * Animates a Text label through "Loading.", "Loading..", "Loading..." and "Loading", changing
 * every 0.3 seconds until the object is disabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TalroDor.Ads
{
    public class TextLoading : MonoBehaviour
    {
        private Text text;
        private void Awake()
        {
            text = GetComponent<Text>();
        }
        // Use this for initialization
        private void Start()
        {
            StartCoroutine(ChangeText());
        }

        private void OnDisable()
        {
            // Stops the ChangeText loop, which never exits by itself.
            this.StopAllCoroutines();
        }

        /// <summary>
        /// count holds the next frame: 0 to 3 give one, two, three and no dots, then count wraps to
        /// 0. One full cycle takes 1.2 s.
        /// </summary>
        IEnumerator ChangeText()
        {
            int count = 0;
            while (true)
            {
                if (count == 0)
                {
                    text.text = "Loading.";
                    count = 1;
                }
                else if (count == 1)
                {
                    text.text = "Loading..";
                    count = 2;
                }
                else if (count == 2)
                {
                    text.text = "Loading...";
                    count = 3;
                }
                else
                {
                    text.text = "Loading";
                    count = 0;
                }
                yield return new WaitForSeconds(0.3f);
            }
        }
    }
}
