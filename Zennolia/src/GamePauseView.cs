/*
 * Holds the pause menu's buttons, texts and panels for its mediator, and shows the crash coin
 * count as a plain number.
 */
using Shell;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using strange.extensions.mediation.impl;

public class GamePauseView : View {
    public GameObject frame;
    public Button closeButton;
    public Button quitButton;
    public Button continueButton;
    public Button settingsButton;
    public TextMeshProUGUI missionText;
    public TextMeshProUGUI objectiveText;
    public RectTransform mainPanel;
    public RectTransform settingsPanel;
    public TextMeshProUGUI crashCoinText;

    public void UpdateCrashCoinsCount(long count) {
        crashCoinText.text = count.ToString();
    }
}
