/*
 * A component that only stores a type string, a data string and an index.
 */
using UnityEngine;

public class FeatureSpot : MonoBehaviour
{
	public string Type
	{
		get;
		set;
	}

	public string Data
	{
		get;
		set;
	}

	public int Index
	{
		get;
		set;
	}

	private void Start()
	{
	}

	private void Update()
	{
	}
}
