/*
 * Base for components that react when a build is switched off. Start calls the subclass's
 * HandleDisabledBuildVersion if Retail is false; otherwise CheckBuildType calls it when Full is
 * false.
 */
using UnityEngine;

public abstract class AbstractByBuildVersion : MonoBehaviour
{
	[Header("Build Version")]
	public bool Retail = true;
	public bool Demo = true;
	public bool ConventionDemo = true;

	[Header("Build Type")]
	public bool Full = true;
	public bool Cheats = true;
	public bool Development = true;

	private void Start()
	{
		if(!Retail)
        {
			HandleDisabledBuildVersion();
        }
        else
        {
			CheckBuildType();
        }
	}

	public void CheckBuildType()
	{
		bool enabledBuildType = false;

		enabledBuildType |= Full;

		if (!enabledBuildType)
		{
			HandleDisabledBuildVersion();
		}
	}

	protected abstract void HandleDisabledBuildVersion();
}
