/*
 * Defines the menu item labels, the preference key and the main spreadsheet id used for syncing
 * data tables with Google Sheets. GoogleSheetsSpreadsheetData describes one spreadsheet by title,
 * id and tab names.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class GoogleSheetsSpreadsheetData {
	public string title;
	public string spreadsheetId;
	public List<string> tabNames;
}

public static class GoogleSheets {
    public const string autoUpdateStartMenuItemName = "Google Sheets Data/Auto Update Combat Data at Game Start";
    public const string autoUpdateCombatMenuItemName = "Google Sheets Data/Auto Update Combat Data Before Battle";
    public const string uploadToServerMenuItemName = "Google Sheets Data/Upload Data to Server When Updating";

    public const string spreadsheetDataPref = "GoogleSheetsSpreadsheetData";

    public static string mainSpreadsheetId = "YOUR_SPREADSHEET_ID";

	public static void UpdateData(List<string> specificTabs = null) {
	}
}
