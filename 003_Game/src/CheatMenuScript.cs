/*
 * Holds references for a cheat panel, time-played counters and a Unix epoch (UTC) reference date.
 */
using System;
using UnityEngine;

public class CheatMenuScript : MonoBehaviour {
	public UIButton cheatButton;
	public GameObject contents;
	public GameObject rootMenu;
	public GameObject timeMenu;
	public UILabel accountCreated;
	public UILabel timePlayed;
	public UILabel timeCheated;
	private bool initialized = false;
	private int timeCheatedCount = 0;
	private static DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
}
