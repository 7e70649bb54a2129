/*
 * Opens a chosen window, optionally disconnecting first, and shows a failure message box when the
 * window callback receives null and _showMessageOnFailure is set.
 */
using UnityEngine;

public class OpenWindowButton : UIButton
{
public UIWindow WindowToOpen;

public bool CloseConnection = false;

[SerializeField]
private bool _showMessageOnFailure;

[SerializeField]
[HideInInspectorIfNot( nameof( _showMessageOnFailure ) )]
private MessageBoxDescriptionOneOption _failureMessage;
	
public override void OnButtonPress() {
    if ( CloseConnection ) {
	GGWPUNConnectionManager.TryDisconnect();
    }
    
    UIWindow.OpenWindow<UIWindow>( WindowToOpen, OnWindowCreated );
}

protected void OnWindowCreated( UIWindow window ) {
    if ( _showMessageOnFailure && window == null ) {
        MessageBox.Create( _failureMessage, null, null );
    }
}
}
