/*
 * Keeps a networked chat log and a typing box. The local client collects typed text and sends it
 * to the server through a command, and the server broadcasts non-empty lines to every client by
 * RPC. Each client stores received messages in a 256-slot ring buffer, overwriting the oldest once
 * it is full, and ShowChatBox renders them oldest first.
 */
using System;
using Mirror;
using UnityEngine;
using UnityEngine.UI;


public class ChatManager : NetworkBehaviour
{
    /// <summary>
    /// Ring buffer: insertIndex is the next slot to write, and length counts stored entries, capped
    /// at the array size.
    /// </summary>
    ChatMessage[] chatMessages = new ChatMessage[256];
    int insertIndex;
    int length;

    string currentBuffer = "";
    bool typingMessage;

    float timeOfLastActivity;
    public float lengthToKeepChatOpenOnActivity = 10;

    // The chat box: its Text shows the messages and the line being typed
    public Text chatText;

    void Start()
    {

    }

    /// <summary>
    /// Return opens the box for typing and sends the typed line; escape closes it. The box stays shown
    /// while typing and for lengthToKeepChatOpenOnActivity seconds after the last activity.
    /// </summary>
    void Update()
    {
        if (typingMessage)
        {
            if (Input.GetKeyDown("return"))
            {
                SendMessage();
                CloseChatBox();
            }
            else if (Input.GetKeyDown("escape"))
            {
                CloseChatBox();
            }
            else if (Input.inputString.Length > 0)
            {
                // Input.inputString holds the characters typed this frame; the return press is
                // checked first, so it sends the line rather than being appended.
                currentBuffer += Input.inputString;
                timeOfLastActivity = Time.time;
            }
        }
        else if (Input.GetKeyDown("return"))
        {
            OpenChatBox();
        }

        if (typingMessage || Time.time <= timeOfLastActivity + lengthToKeepChatOpenOnActivity)
        {
            ShowChatBox();
        }
        else
        {
            HideChatBox();
        }
    }

    void OpenChatBox()
    {
        typingMessage = true;
        timeOfLastActivity = Time.time;
    }

    void CloseChatBox()
    {
        typingMessage = false;
        currentBuffer = "";
        timeOfLastActivity = Time.time;
    }

    void HideChatBox()
    {
        chatText.gameObject.SetActive(false);
    }

    void ShowChatBox()
    {
        // Oldest message first; the oldest entry sits length entries behind insertIndex
        string text = "";
        for (int i = 0; i < length; i++)
        {
            // Example: after 258 messages, insertIndex is 2 and length is 256, so i = 0 reads slot
            // (2 − 256 + 0 + 256) % 256 = 2, the oldest surviving entry.
            text += chatMessages[(insertIndex - length + i + chatMessages.Length) % chatMessages.Length].message + "\n";
        }
        chatText.text = typingMessage ? text + "> " + currentBuffer : text;
        chatText.gameObject.SetActive(true);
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

    [Command(ignoreAuthority = true)]
    void CmdWriteMessage(ChatMessage chatMessage)
    {
        if (chatMessage.message.Length > 0)
            RpcNotifyClientMessage(chatMessage);
    }

    [ClientRpc]
    void RpcNotifyClientMessage(ChatMessage chatMessage)
    {
        chatMessages[insertIndex] = chatMessage;
        insertIndex = (insertIndex + 1) % chatMessages.Length;
        // Receiving a message restarts the open timer, so the box appears on every client.
        timeOfLastActivity = Time.time;
        if (length < chatMessages.Length)
            length++;
    }
}

[Serializable]
public struct ChatMessage
{
    public string message;
    /// <summary>
    /// Set from the sender's Time.time in SendMessage.
    /// </summary>
    public float timestamp;
    public ChatMessage(string message, float timestamp)
    {
        this.message = message;
        this.timestamp = timestamp;
    }
}
