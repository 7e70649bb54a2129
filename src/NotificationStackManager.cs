/*
 * Keeps one notification stack per id so notifications can be added by id from anywhere; a request
 * for an unknown id is logged and returns null.
 */
using System.Collections.Generic;
using UnityEngine;

public static class NotificationStackManager
{
    private static Dictionary<string, NotificationStack> _notificationStacks = new Dictionary<string, NotificationStack>();

    public static void RegisterNotificationStack(NotificationStack stack)
    {
        if (!_notificationStacks.ContainsKey(stack.StackId))
        {
            _notificationStacks.Add(stack.StackId, stack);
        }
        else
        {
            // A second stack with a taken id is not registered and its component is destroyed, so
            // the first one keeps the id.
            GameObject.Destroy(stack);
        }
    }

    public static void UnregisterNotificationStack(NotificationStack stack)
    {
        // The identity check stops a rejected duplicate from removing the registered stack when it
        // is destroyed.
        if (_notificationStacks.ContainsKey(stack.StackId) && _notificationStacks[stack.StackId] == stack)
        {
            _notificationStacks.Remove(stack.StackId);
        }
    }

    public static T AddNotification<T>(string stackId, T notifcation) where T : CornerNotification
    {
        if (_notificationStacks.ContainsKey(stackId))
        {
            return _notificationStacks[stackId].AddNotification<T>(notifcation);
        }
        else
        {
            LogVerbose("NotificationStack with id " + stackId + " could not be found");
        }

        return null;
    }

    private static void LogVerbose(string message)
    {
        Debug.Log(message);
    }
}
