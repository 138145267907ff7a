/*
 * Switches from the current info page to another when this object's Button is clicked, after a 0.1
 * second delay. The target page is shown before the current one is hidden, and either page may be
 * unset.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OpenInfoPage : MonoBehaviour
{
    public GameObject m_CurrentInfoPage;
    public GameObject m_InfoPage;

    private Button button;

    private void Awake()
    {
        button = GetComponent<Button>();
        // The listener is removed again in OnDestroy, paired with this registration.
        button.onClick.AddListener(OnButtonClicked);
    }

    private void OnDestroy()
    {
        button.onClick.RemoveListener(OnButtonClicked);
    }

    public void OnButtonClicked()
    {
        StartCoroutine(CoOnButtonClickedDelayed());
    }

    private IEnumerator CoOnButtonClickedDelayed()
    {
        yield return new WaitForSeconds(0.1f);
        if (m_InfoPage != null)
        {
            m_InfoPage.SetActive(true);
        }
        if (m_CurrentInfoPage != null)
        {
            m_CurrentInfoPage.SetActive(false);
        }
    }
}
