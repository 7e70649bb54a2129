/*
 * Registers itself by id with the stack manager while it exists and places added notifications as
 * copies under its vertical layout.
 */
using UnityEngine;
using UnityEngine.UI;

public class NotificationStack : MonoBehaviour
{
    public string StackId;

    [SerializeField]
    protected VerticalLayoutGroup _verticalLayoutGroup;

    private void Start()
    {
        NotificationStackManager.RegisterNotificationStack(this);
    }

    private void OnDestroy()
    {
        NotificationStackManager.UnregisterNotificationStack(this);
    }

    public T AddNotification<T>(T notification) where T : CornerNotification
    {
        // Returns the new copy, not the passed template.
        return Instantiate(notification, Vector3.zero, Quaternion.identity, _verticalLayoutGroup.transform);
    }
}
