/*
 * Lets a player file a tracker issue from inside the game: F3 pauses time, captures the screen and
 * opens a form, and Enter or a call to SubmitJira sends it. The summary, description, priority,
 * screenshot, subclass-supplied custom fields and optional log files are bundled into an Issue and
 * sent through JiraRest on a background thread. Update polls the connection's IsBusy flag each
 * frame and closes the dialog when the send ends, restoring the saved time scale and destroying
 * the screenshot texture. Subclasses supply the project key, summary prefix, custom fields,
 * attachment paths and the show and close hooks.
 */
using JiraRestLibrary;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using static JiraRestLibrary.JiraRest;

namespace CyveVio
{
    public abstract class JiraReporter : MonoBehaviour
    {
        const string USERNAME = "guest@example.com";
        const string PWD = "<API_TOKEN>";
        const string URL = "https://tracker.example/";

        [Header("UI Elements")]
        [SerializeField] GameObject MenuToggle = default;
        [SerializeField] GameObject CreatingObject = default;
        [SerializeField] protected InputField Summary = default;
        [SerializeField] InputField Description = default;
        [SerializeField] RawImage Preview = default;
        [SerializeField] Toggle UploadLog = default;
        [SerializeField] Dropdown Priority = default;

        JiraRest m_JiraRestConnection = default;
        float m_PreviousTimeScale = default;
        Texture2D m_CreatedTexture = default;
        /// <summary>
        /// True from a submit until Update sees the connection idle; while set, Update ignores all
        /// key input.
        /// </summary>
        bool m_IsBusy = false;

        /// <summary>
        /// Filled on the main thread in SubmitJira just before the worker thread starts, then read
        /// by CreateIssue on that thread.
        /// </summary>
        string[] m_AttachmentPaths = default;

        protected abstract string GetProjectKey();
        protected abstract void OnPopupShow();
        protected abstract void OnPopupClosed();
        protected abstract List<CustomField> GetCustomFields();
        protected abstract string[] GetAttachmentPaths();
        protected abstract string GetSummaryPrefix();

        protected void Start()
        {
            // Created once here; Update and SubmitJira use the connection without a null check.
            m_JiraRestConnection = new JiraRest(USERNAME, PWD, URL, GetProjectKey());
        }

        private string GetSummaryText()
        {
            // The prefix is joined before cleaning, so its characters are replaced too.
            return MakeTextSafe(GetSummaryPrefix() + Summary.text);
        }

        private string GetDescriptionText()
        {
            return MakeTextSafe(Description.text);
        }

        private string MakeTextSafe(string text)
        {
            // For example, a/b "c" becomes a|b 'c'.
            return text.Replace("\"", "'").Replace(@"\", "|").Replace(@"/", "|");
        }

        protected void Update()
        {
            if (m_IsBusy)
            {
                // Closes the dialog only after the send thread's request is no longer busy.
                if (!m_JiraRestConnection.IsBusy)
                {
                    m_IsBusy = false;
                    CloseDialog();
                }
                return;
            }

            // F3 is ignored while the form is already open.
            if (Input.GetKeyDown(KeyCode.F3) && !MenuToggle.activeInHierarchy)
            {
                Summary.text = "";
                Description.text = "";
                // Saved before pausing so CloseDialog can restore the exact previous scale.
                m_PreviousTimeScale = Time.timeScale;
                Time.timeScale = 0f;
                m_CreatedTexture = ScreenCapture.CaptureScreenshotAsTexture();
                OnPopupShow();
                Preview.texture = m_CreatedTexture;
                MenuToggle.SetActive(true);
                Summary.Select();
                Summary.ActivateInputField();
            }
            else if (MenuToggle.activeInHierarchy)
            {
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    CloseDialog();
                }
                else if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
                {
                    SubmitJira();
                }
                else if (Input.GetKeyDown(KeyCode.Tab) && Summary.isFocused)
                {
                    Description.Select();
                    Description.ActivateInputField();
                }
            }
        }

        void CreateIssue(byte[] screenshotData, List<CustomField> customFields)
        {
            List<Attachment> attachments = new List<Attachment>();
            // The screenshot is always the first attachment; log files follow only when the toggle
            // is on.
            attachments.Add(new StreamAttachment("Screenshot.png", screenshotData));
            if (UploadLog.isOn)
            {
                for (int i = 0; i < m_AttachmentPaths.Length; i++)
                {
                    attachments.Add(new PathAttachment(m_AttachmentPaths[i]));
                }
            }
            // Priority is sent as the text of the dropdown's selected option.
            Issue issue = new Issue(GetSummaryText(), GetDescriptionText(), Priority.options[Priority.value].text);
            issue.CustomFields = customFields;
            issue.Attachments = attachments;
            m_JiraRestConnection.CreateIssue(issue);
        }

        public void SubmitJira()
        {
            // The summary is checked raw, without its prefix, while the description is checked
            // after cleaning; either being empty aborts with no feedback.
            if (string.IsNullOrEmpty(Summary.text) || string.IsNullOrEmpty(GetDescriptionText())) { return; }
            // PNG encoding and custom fields are gathered here on the main thread, as Unity
            // objects should be used from it; the thread receives only the bytes and the list.
            byte[] screenshotData = m_CreatedTexture.EncodeToPNG();
            List<CustomField> customFields = GetCustomFields();
            m_IsBusy = true;
            // Raised before the thread starts, else Update could see the connection idle and close
            // the dialog before the request begins.
            m_JiraRestConnection.IsBusy = true;
            CreatingObject.SetActive(true);
            m_AttachmentPaths = GetAttachmentPaths();
            Thread thread = new Thread(() => CreateIssue(screenshotData, customFields));
            thread.Start();
        }

        public void CloseDialog()
        {
            CreatingObject.SetActive(false);
            // Frees the screenshot texture; a new one is captured on each F3.
            Object.Destroy(m_CreatedTexture);
            OnPopupClosed();
            Time.timeScale = m_PreviousTimeScale;
            MenuToggle.SetActive(false);
        }
    }
}
