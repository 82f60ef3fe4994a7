/*
 * Shows one modal message panel at a time and queues any further requests while it is open. It
 * also remembers "don't show again" choices in GameSettings. The static ShowInfoMessage fills the
 * label, lays out the optional OK and Cancel buttons, and stores the callback on the component
 * attached to each button. When a button is pressed, OnPress routes to OnPressButton. That method
 * saves the checkbox choice, hides the panel, invokes the callback, and then dequeues messages
 * until one is displayed. If none is displayed, it unpauses the game.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CRPLInfoPanel : MonoBehaviour
{
    public delegate void InfoPanelButtonCallback(int button);

    /// <summary>
    /// This queue is static and shared by every instance. Entries are added while the panel is
    /// visible and drained from OnPressButton.
    /// </summary>
    private static Queue<Message> queuedMessages = new Queue<Message>();

    public static void ClearQueuedMessages()
    {
        queuedMessages.Clear();
    }

    public static void ShowInfoMessage(string message)
    {
        // An ID of -1 means the message has no "don't show again" checkbox and is never
        // suppressed.
        ShowInfoMessage(message, -1);
    }

    public static void ShowInfoMessage(string message, int dontShowAgainCheckboxID)
    {
        ShowInfoMessage(message, dontShowAgainCheckboxID, null, null, null);
    }

    /// <summary>
    /// This checks the in-memory list without calling GameSettings.Read first, unlike
    /// ShowInfoMessage.
    /// </summary>
    public static bool WillShowInfoMessage(int dontShowAgainCheckboxID)
    {
        return !GameSettings.dontShowAgainDialogIDs.Contains(dontShowAgainCheckboxID);
    }

    public static void ShowInfoMessage(string message, int dontShowAgainCheckboxID, string okButtonText, string cancelButtonText, InfoPanelButtonCallback callback)
    {
        if (dontShowAgainCheckboxID != -1)
        {
            // Settings are re-read here so that an ID saved since the last read still suppresses
            // the message.
            GameSettings.Read();
            if (GameSettings.dontShowAgainDialogIDs.Contains(dontShowAgainCheckboxID))
            {
                return;
            }
        }
        //Needs to happen after the above because the GameSettings might say it can't show this message
        GameObject infoPanel = UberFind.Find("UI Root (2D)", "CRPLInfoPanel");
        // While a message is already on screen, the new one is queued with all of its arguments
        // instead of overwriting the visible text.
        if (infoPanel.active)
        {
            queuedMessages.Enqueue(new Message(message, dontShowAgainCheckboxID, okButtonText, cancelButtonText, callback));
            return;
        }

        infoPanel.SetActiveRecursively(true);
        infoPanel.transform.Find("InfoMessage").GetComponent<UILabel>().text = message;

        GameObject okButton = infoPanel.transform.Find("InfoOKButton").gameObject;
        GameObject cancelButton = infoPanel.transform.Find("InfoCancelButton").gameObject;
        // A null button text hides that button. With both texts null, no button is shown and no
        // positions are changed.
        if (okButtonText != null)
        {
            NGUITools.SetActive(okButton, true);
            okButton.transform.Find("Label").GetComponent<UILabel>().text = okButtonText;
        }
        else
        {
            NGUITools.SetActive(okButton, false);
        }
        if (cancelButtonText != null)
        {
            cancelButton.transform.Find("Label").GetComponent<UILabel>().text = cancelButtonText;
            NGUITools.SetActive(cancelButton, true);
        }
        else
        {
            NGUITools.SetActive(cancelButton, false);
        }
        //Depending on which buttons are displayed, center them if need be
        if (okButtonText != null && cancelButtonText == null)
        {
            okButton.transform.localPosition = new Vector3(0, -20, 0);
        }
        else if (okButtonText != null && cancelButtonText != null)
        {
            okButton.transform.localPosition = new Vector3(-105, -20, 0);
            // When both buttons show, they sit symmetrically at x -105 and x 105. A lone button is
            // centred at x 0.
            cancelButton.transform.localPosition = new Vector3(105, -20, 0);
        }
        else if (okButtonText == null && cancelButtonText != null)
        {
            cancelButton.transform.localPosition = new Vector3(0, -20, 0);
        }
        if (callback != null)
        {
            // The callback lives on each button's own component, so whichever button is pressed
            // can invoke it. The else branch clears it, so a callback from an earlier message
            // cannot fire again.
            okButton.GetComponent<CRPLInfoPanel>().callback = callback;
            cancelButton.GetComponent<CRPLInfoPanel>().callback = callback;
        }
        else
        {
            okButton.GetComponent<CRPLInfoPanel>().callback = null;
            cancelButton.GetComponent<CRPLInfoPanel>().callback = null;
        }

        // The checkbox's MetaData carries the ID. OnPressButton reads it back when the box is
        // ticked.
        MetaData testData = infoPanel.transform.Find("DontShowAgainCheckbox").GetComponent<MetaData>();
        if (dontShowAgainCheckboxID != -1)
        {
            testData.Clear();
            // The data is cleared first so that only this message's ID is stored.
            testData.Add("id", dontShowAgainCheckboxID);
            NGUITools.SetActive(testData.gameObject, true);
        }
        else
        {
            NGUITools.SetActive(testData.gameObject, false);
        }
    }

    /// <summary>
    /// Set by ShowInfoMessage on the OK and Cancel button objects. It is null when the message has
    /// no callback.
    /// </summary>
    public InfoPanelButtonCallback callback = null;

    /// <summary>
    /// Acts only on press-down. The button is identified by the name of UICamera.lastHit rather
    /// than by this component's own object.
    /// </summary>
    void OnPress(bool isDown)
    {
        if (isDown)
        {
            if (UICamera.lastHit.transform != null && UICamera.lastHit.transform.name == "InfoCloseButton")
            {
                OnPressButton("InfoCloseButton");
            }
            else if (UICamera.lastHit.transform != null && UICamera.lastHit.transform.name == "InfoOKButton")
            {
                OnPressButton("InfoOKButton");
            }
            else if (UICamera.lastHit.transform != null && UICamera.lastHit.transform.name == "InfoCancelButton")
            {
                OnPressButton("InfoCancelButton");
            }
        }
    }

    public class Message
    {
        public string message;
        public int dontShowAgainCheckboxID;
        public string okButtonText;
        public string cancelButtonText;
        public InfoPanelButtonCallback callback;

        public Message(string message, int dontShowAgainCheckboxID, string okButtonText, string cancelButtonText, CRPLInfoPanel.InfoPanelButtonCallback callback)
        {
            this.message = message;
            this.dontShowAgainCheckboxID = dontShowAgainCheckboxID;
            this.okButtonText = okButtonText;
            this.cancelButtonText = cancelButtonText;
            this.callback = callback;
        }
    }

    public void OnPressButton(string buttonName)
    {
        // An unrecognised name leaves isButton false and button at -1. The panel then stays
        // visible and no callback runs, but the queue below is still processed.
        bool isButton = false;
        int button = -1;
        //This is a bit confusing. The way it is set up is the close button is button 1 and the OK button is button 0
        if (buttonName == "InfoCloseButton")
        {
            button = 1;
            isButton = true;
        } 
        else if (buttonName == "InfoOKButton")
        {
            button = 0;
            isButton = true;
        } 
        else if (buttonName == "InfoCancelButton")
        {
            // Close and Cancel both report 1, so a callback cannot tell them apart.
            button = 1;
            isButton = true;
        }

        if (isButton)
        {
            GameObject infoPanel = UberFind.Find("UI Root (2D)", "CRPLInfoPanel");
            //Dont show again stuff
            UICheckbox testCheckbox = infoPanel.transform.Find("DontShowAgainCheckbox").GetComponent<UICheckbox>();
            if (testCheckbox.isChecked)
            {
                MetaData testData = testCheckbox.GetComponent<MetaData>();
                // The ID is saved only when one was stored. A message shown with ID -1 hides the
                // checkbox and stores nothing.
                if (testData.Get("id") != null)
                {
                    // The sequence Read, Add, Write updates the list on top of the latest saved
                    // settings. Adding an ID that is already present depends on the list type of
                    // dontShowAgainDialogIDs.
                    GameSettings.Read();
                    GameSettings.dontShowAgainDialogIDs.Add((int)testData.Get("id"));
                    GameSettings.Write();
                }
            }

            // The panel must be hidden before the queue is drained. Otherwise ShowInfoMessage
            // would find it active and put the next message straight back into the queue.
            infoPanel.SetActiveRecursively(false);
        }

        if (button != -1 && callback != null)
        {
            // The callback runs before the next queued message is shown, so it sees the panel
            // hidden.
            callback(button);
        }

        bool shown = false;
        // A dequeued message can be suppressed by its "don't show again" ID and never appear. The
        // loop therefore keeps going until the panel is active again or the queue is empty.
        while (!shown && queuedMessages.Count > 0)
        {
            Message next = queuedMessages.Dequeue();
            ShowInfoMessage(next.message, next.dontShowAgainCheckboxID, next.okButtonText, next.cancelButtonText, next.callback);
            shown = UberFind.Find("UI Root (2D)", "CRPLInfoPanel").active;
        }
        // The game is unpaused only when no message is left on screen.
        if (!shown && GameSpace.instance.paused)
        {
            GameSpace.instance.paused = false;
        }
    }
}
