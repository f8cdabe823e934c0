// Stand-in for ShareSDK, the sign-in and sharing service: no such service is here. Sign-in takes the
// account in SHARE_USER_ID and SHARE_TOKEN, sharing answers for the first platform offered, and each
// answer reaches its handler on a later frame. MiniJSON hands its parsing to System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine;

namespace cn.sharesdk.unity3d
{
    public enum PlatformType { SinaWeibo = 1, QQ, WeChat, WeChatMoments, Facebook, Twitter }

    public enum ResponseState { Begin, Success, Fail, Cancel }

    public enum ContentType { Auto, Text, Image, Webpage }

    public class ShareContent
    {
        internal readonly Hashtable fields = new Hashtable();

        public void SetText(string text) { fields["text"] = text; }
        public void SetTitle(string title) { fields["title"] = title; }
        public void SetImageUrl(string imageUrl) { fields["imageUrl"] = imageUrl; }
        public void SetImagePath(string imagePath) { fields["imagePath"] = imagePath; }
        public void SetTitleUrl(string titleUrl) { fields["titleUrl"] = titleUrl; }
        public void SetUrl(string url) { fields["url"] = url; }
        public void SetShareType(ContentType type) { fields["type"] = type.ToString(); }
    }

    public class ShareSDK : MonoBehaviour
    {
        public delegate void EventHandler(int reqID, ResponseState state, PlatformType type, Hashtable data);

        public EventHandler authHandler;
        public EventHandler shareHandler;
        public EventHandler showUserHandler;
        public EventHandler getFriendsHandler;
        public EventHandler followFriendHandler;

        readonly Dictionary<PlatformType, Hashtable> authorized = new Dictionary<PlatformType, Hashtable>();
        int lastReqID;

        public bool IsClientValid(PlatformType type)
        {
            return type == PlatformType.QQ || type == PlatformType.WeChat || type == PlatformType.WeChatMoments;
        }

        public int Authorize(PlatformType type)
        {
            Hashtable auth = SignIn(type);
            return Answer(() => authHandler, type, auth);
        }

        public int GetUserInfo(PlatformType type)
        {
            Hashtable auth = SignIn(type);
            return Answer(() => showUserHandler, type, auth == null ? null : new Hashtable { { "nickname", auth["userID"] } });
        }

        public Hashtable GetAuthInfo(PlatformType type)
        {
            Hashtable auth;
            return authorized.TryGetValue(type, out auth) ? auth : null;
        }

        public void CancelAuthorize(PlatformType type) { authorized.Remove(type); }

        public int ShowPlatformList(PlatformType[] platforms, ShareContent content, int x, int y)
        {
            PlatformType type = platforms != null && platforms.Length > 0 ? platforms[0] : PlatformType.QQ;
            string imagePath = content.fields["imagePath"] as string;
            Hashtable shared = (Hashtable)content.fields.Clone();
            Engine.Print("ShareSDK share to " + type + ": " + MiniJSON.jsonEncode(shared));
            return Answer(() => shareHandler, type, imagePath == null || File.Exists(imagePath) ? shared : null);
        }

        Hashtable SignIn(PlatformType type)
        {
            string user = Environment.GetEnvironmentVariable("SHARE_USER_ID");
            string token = Environment.GetEnvironmentVariable("SHARE_TOKEN");
            if (!IsClientValid(type) || string.IsNullOrEmpty(user) || string.IsNullOrEmpty(token)) return null;
            Hashtable auth = new Hashtable { { "userID", user }, { "token", token } };
            authorized[type] = auth;
            return auth;
        }

        // A null result answers Fail.
        int Answer(Func<EventHandler> handler, PlatformType type, Hashtable result)
        {
            int reqID = ++lastReqID;
            StartCoroutine(AnswerLater(handler, reqID, type, result));
            return reqID;
        }

        IEnumerator AnswerLater(Func<EventHandler> handler, int reqID, PlatformType type, Hashtable result)
        {
            yield return null;
            EventHandler h = handler();
            if (h == null) yield break;
            if (result != null) h(reqID, ResponseState.Success, type, result);
            else h(reqID, ResponseState.Fail, type, new Hashtable { { "msg", "not signed in or not available: " + type }, { "stack", string.Empty } });
        }
    }

    /// <summary>JSON to and from Hashtable, ArrayList, string, double, bool and null.</summary>
    public static class MiniJSON
    {
        public static string jsonEncode(object json)
        {
            MemoryStream stream = new MemoryStream();
            using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                Write(writer, json);
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static object jsonDecode(string json)
        {
            if (json == null) return null;
            try
            {
                using (JsonDocument document = JsonDocument.Parse(json)) return Read(document.RootElement);
            }
            catch (JsonException) { return null; }
        }

        static void Write(Utf8JsonWriter writer, object value)
        {
            if (value == null) writer.WriteNullValue();
            else if (value is string || value is Enum || value is char) writer.WriteStringValue(value.ToString());
            else if (value is bool) writer.WriteBooleanValue((bool)value);
            else if (value is IDictionary dictionary)
            {
                writer.WriteStartObject();
                foreach (DictionaryEntry entry in dictionary)
                {
                    writer.WritePropertyName(entry.Key.ToString());
                    Write(writer, entry.Value);
                }
                writer.WriteEndObject();
            }
            else if (value is IEnumerable list)
            {
                writer.WriteStartArray();
                foreach (object item in list) Write(writer, item);
                writer.WriteEndArray();
            }
            else writer.WriteNumberValue(Convert.ToDouble(value));
        }

        static object Read(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    Hashtable table = new Hashtable();
                    foreach (JsonProperty property in element.EnumerateObject()) table[property.Name] = Read(property.Value);
                    return table;
                case JsonValueKind.Array:
                    ArrayList list = new ArrayList();
                    foreach (JsonElement item in element.EnumerateArray()) list.Add(Read(item));
                    return list;
                case JsonValueKind.String: return element.GetString();
                case JsonValueKind.Number: return element.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }
    }
}
