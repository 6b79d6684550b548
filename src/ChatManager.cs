using System;
using Mirror;
using UnityEngine;


/// <summary>
/// Keeps the last 256 chat messages in a ring buffer on each client.
/// </summary>
public class ChatManager : NetworkBehaviour
{
    ChatMessage[] chatMessages = new ChatMessage[256];
    int insertIndex;
    int length;

    string currentBuffer = "";
    bool typingMessage;

    float timeOfLastActivity;
    public float lengthToKeepChatOpenOnActivity = 10;

    void Start()
    {

    }

    void Update()
    {

    }

    void OpenChatBox()
    {

    }

    void CloseChatBox()
    {

    }

    void HideChatBox()
    {

    }

    void ShowChatBox()
    {

    }

    void ExecuteCommand()
    {
        ChatMessage chatMessage = new ChatMessage(currentBuffer, Time.time);

        currentBuffer = "";
    }

    void SendMessage()
    {
        ChatMessage chatMessage = new ChatMessage(currentBuffer, Time.time);
        CmdWriteMessage(chatMessage);
        currentBuffer = "";
    }

    /// <summary>
    /// Any client may call this, not just the owner. Empty messages are dropped on the server
    /// before broadcast.
    /// </summary>
    [Command(ignoreAuthority = true)]
    void CmdWriteMessage(ChatMessage chatMessage)
    {
        if (chatMessage.message.Length > 0)
            RpcNotifyClientMessage(chatMessage);
    }

    [ClientRpc]
    void RpcNotifyClientMessage(ChatMessage chatMessage)
    {
        // Once full, the oldest entry is overwritten. length stops at 256, and the oldest entry is
        // at insertIndex whenever length is 256.
        chatMessages[insertIndex] = chatMessage;
        insertIndex = (insertIndex + 1) % chatMessages.Length;
        timeOfLastActivity = Time.time;
        if (length < chatMessages.Length)
            length++;
    }
}

[Serializable]
public struct ChatMessage
{
    public string message;
    public float timestamp;
    public ChatMessage(string message, float timestamp)
    {
        this.message = message;
        this.timestamp = timestamp;
    }
}
