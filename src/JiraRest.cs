/*
 * Files a bug in Jira through REST API v2 in two blocking requests. CreateIssue posts the issue's
 * fields, reads the new issue key from the reply and then posts every attachment to that key as
 * one multipart form. The constructor sets the base address and the basic-auth and token headers
 * once on the shared client. Any failure is caught and logged, and IsBusy is cleared at the end
 * either way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;

namespace JiraRestLibrary
{
    public class JiraRest
    {
        public record CustomField(string Id, string Value);

        public record Attachment(string FileName, Func<byte[]> Read);

        public record StreamAttachment(string FileName, byte[] Data) : Attachment(FileName, () => Data);

        // The file is read only when it is sent, so a log written until then is whole.
        public record PathAttachment(string FilePath) : Attachment(Path.GetFileName(FilePath), () => File.ReadAllBytes(FilePath));

        public record Issue(string Summary, string Description, string Priority)
        {
            public List<CustomField> CustomFields { get; set; } = new();
            public List<Attachment> Attachments { get; set; } = new();
        }

        HttpClient m_Client = new();
        string m_ProjectKey;

        public bool IsBusy { get; set; }

        /// <summary>
        /// With JIRA_URL unset, url must be an absolute address: the empty url the test passes
        /// would throw here.
        /// </summary>
        public JiraRest(string username, string password, string url, string projectKey)
        {
            // JIRA_URL points it at another server, such as a stand-in on this machine.
            m_Client.BaseAddress = new Uri(Environment.GetEnvironmentVariable("JIRA_URL") ?? url);
            // For the test's user and token, this encodes "user:token" in base64.
            byte[] credentials = Encoding.UTF8.GetBytes(username + ":" + password);
            m_Client.DefaultRequestHeaders.Add("Authorization", "Basic " + Convert.ToBase64String(credentials));
            // Jira refuses attachments without this header.
            m_Client.DefaultRequestHeaders.Add("X-Atlassian-Token", "no-check");
            m_ProjectKey = projectKey;
        }

        public void CreateIssue(Issue issue)
        {
            try
            {
                Dictionary<string, object> fields = new()
                {
                    ["project"] = new { key = m_ProjectKey },
                    ["issuetype"] = new { name = "Bug" },
                    ["summary"] = issue.Summary,
                    ["description"] = issue.Description,
                    ["priority"] = new { name = issue.Priority },
                };
                foreach (CustomField field in issue.CustomFields)
                {
                    // A custom field whose Id equals a standard key such as summary replaces that
                    // field.
                    fields[field.Id] = field.Value;
                }
                // A status outside 2xx throws into the catch, so no attachments are sent in that
                // case.
                HttpContent created = m_Client.PostAsJsonAsync("rest/api/2/issue", new { fields }).Result.EnsureSuccessStatusCode().Content;
                string key = created.ReadFromJsonAsync<JsonElement>().Result.GetProperty("key").GetString();
                MultipartFormDataContent form = new();
                foreach (Attachment attachment in issue.Attachments)
                {
                    // Read runs here, so a PathAttachment reads its file only now; a missing file
                    // throws, which leaves the issue created but without attachments.
                    form.Add(new ByteArrayContent(attachment.Read()), "file", attachment.FileName);
                }
                // The form is posted even when it holds no parts.
                m_Client.PostAsync("rest/api/2/issue/" + key + "/attachments", form).Result.EnsureSuccessStatusCode();
            }
            catch (Exception e)
            {
                // An exception would end the worker thread and leave the connection busy.
                Console.Error.WriteLine("Jira report failed: " + e.Message);
            }
            IsBusy = false;
        }
    }
}
