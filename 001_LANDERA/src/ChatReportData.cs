/*
 * One report reason: the Id sent to the server plus its Title locale key.
 */
using UnityEngine;

public class ChatReportData {
	public string Id { get; set; }
	public string Title { get; set; }
}
