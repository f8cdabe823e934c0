/* Stand-in for the channel's native login SDK (gangaOnlineUnityHelper): no channel service is here.
 * login signs in the account named by CHANNEL_USER_ID and CHANNEL_TOKEN; results go back to the game
 * through UnitySendMessage, which the activity (context) hands over. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct {
    void (*unity_send_message)(const char *game_object, const char *method, const char *message);
    void (*print)(const char *text);
} activity;

static char listener_object[256];
static char listener_method[256];

static void escape_json(char *out, size_t size, const char *in)
{
    size_t n = 0;
    for (; *in && n + 2 < size; in++) {
        if (*in == '"' || *in == '\\') out[n++] = '\\';
        out[n++] = *in;
    }
    out[n] = '\0';
}

static void answer(void *context, const char *message)
{
    ((activity *)context)->unity_send_message(listener_object, listener_method, message);
}

void setLoginListener(void *context, const char *game_object, const char *listener)
{
    snprintf(listener_object, sizeof listener_object, "%s", game_object);
    snprintf(listener_method, sizeof listener_method, "%s", listener);
}

void login(void *context, const char *custom_params)
{
    const char *user = getenv("CHANNEL_USER_ID"), *token = getenv("CHANNEL_TOKEN");
    char user_json[512], token_json[512], message[1400];
    if (!user || !*user || !token || !*token) {
        answer(context, "{\"result\":\"2\"}");
        return;
    }
    escape_json(user_json, sizeof user_json, user);
    escape_json(token_json, sizeof token_json, token);
    snprintf(message, sizeof message, "{\"result\":\"1\",\"userinfo\":{\"channelid\":\"standin-channel\","
             "\"channeluserid\":\"%s\",\"token\":\"%s\",\"productcode\":\"standin-product\"}}", user_json, token_json);
    answer(context, message);
}

void logout(void *context, const char *custom_params)
{
    answer(context, "{\"result\":\"0\"}");
}

void setRoleData(void *context, const char *role_id, const char *role_name, const char *role_level, const char *zone_id, const char *zone_name)
{
    char text[1024];
    snprintf(text, sizeof text, "SDK setRoleData %s %s %s %s %s", role_id, role_name, role_level, zone_id, zone_name);
    ((activity *)context)->print(text);
}

void setData(void *context, const char *key, const char *value)
{
    char text[2048];
    snprintf(text, sizeof text, "SDK setData %s %s", key, value);
    ((activity *)context)->print(text);
}
