/*
 * Talks to the game's web API. Each public method packs its arguments into a dictionary of form
 * fields and hands it, with a reply handler, to the GetData coroutine, which posts it and passes
 * the raw reply text back. The handler parses that text as JSON and calls the caller's callback,
 * sending the same call again on failure as the retry rule inside Login describes. Trivia calls go
 * to a second address and carry a cookie held in a static field, so every Connection instance
 * shares one trivia cookie. Transport errors and used-up retries both end in ConnectionError,
 * which reloads the scene once the player confirms.
 */
using System;
using System.Net;
using SimpleJSON;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;

public class Connection : MonoBehaviour {
	/// <summary>
	/// Both addresses are public and static, so changing one affects every later request from any
	/// instance; GetData reads them only when it sends.
	/// </summary>
	public static string Url = "https://bonusgame.example/api/v2/api.php";
	public static string TriviaUrl = "https://bonusgame.example/api/v2/trivia/Trivia.php";
	/// <summary>
	/// Sent as the Cookie header on every trivia request and replaced whenever a trivia reply
	/// carries a SET-COOKIE header; it starts empty, so the first trivia call of a run sends an
	/// empty cookie.
	/// </summary>
	public static string cookie = String.Empty;
	// How many more times a call whose reply can't be read is sent, unless the call says otherwise.
	public const int MaxRetries = 3;

	/// <summary>
	/// Posts the login method with the given credentials and passes the parsed reply to Completed;
	/// the reply's contents are not checked here, so a refused login still reaches Completed as
	/// JSON.
	/// </summary>
	public void Login(string Username, string Password, Action<JSONNode> Completed, int Retries = MaxRetries) {
		var data = new Dictionary<string, string>();
		data.Add("method", "login");
		data.Add("username", Username);
		data.Add("password", Password);
		
		// Retry rule shared by every call below: if parsing the reply or running Completed throws
		// while the reply text is not empty, the same request is sent again with the same
		// arguments, at most Retries more times. An empty reply, or one more failure, shows the
		// connection error. Plays and purchases are not sent again by default: the server may
		// already have spent the token or the bonus for the first.
		StartCoroutine(GetData(data, (WebData) => {
			try {
				Completed(JSON.Parse(WebData));
			}
			catch(Exception e) {
				Debug.Log(WebData + " " + e.Message);
				// Example: with the default of 3, a reply that keeps failing to parse is sent four
				// times in all, each time through a new coroutine, before the error message
				// appears.
				if(WebData != string.Empty && Retries > 0) {
					Login(Username, Password, Completed, Retries - 1);
				}
				else {
					ConnectionError();
				}
			}
		}));
	}
	
	/// <summary>
	/// Compares the server's version field with the caller's Version. Only when the server's is
	/// higher does it show a message whose confirmation opens the store page and quits; Success is
	/// not called in that case.
	/// </summary>
	public void CheckVersion(int Version, Action Success, int Retries = MaxRetries) {
		var data = new Dictionary<string, string>();
		data.Add("method", "version");
		
		StartCoroutine(GetData(data, (WebData) => {
			try {
				var o = JSON.Parse(WebData);
				
				// Example: server 5 and local 4 shows the update message, while server 4 and local
				// 4 calls Success. An exception thrown inside Success is caught below and sends
				// the version check again.
				if(o["version"].AsInt > Version) {
					MessageBox.Show("Yeni sürüm yayında. Hemen google playe girip güncelle!", () => {
						Application.OpenURL("market://details?id=com.example.bonusavcisi");
						Application.Quit();
					});
				}
				else {
					Success();
				}
			}
			catch(Exception e) {
				Debug.Log(WebData + " " + e.Message);
				if(WebData != string.Empty && Retries > 0) {
					CheckVersion(Version, Success, Retries - 1);
				}
				else {
					ConnectionError();
				}
			}
		}));
	}
	
	public void LostPassword(string Username, Action<JSONNode> Completed, int Retries = MaxRetries) {
		var data = new Dictionary<string, string>();
		data.Add("method", "lostpassword");
		data.Add("username", Username);
		
		StartCoroutine(GetData(data, (WebData) => {
			try {
				Completed(JSON.Parse(WebData));
			}
			catch(Exception e) {
				Debug.Log(WebData + " " + e.Message);
				if(WebData != string.Empty && Retries > 0) {
					LostPassword(Username, Completed, Retries - 1);
				}
				else {
					ConnectionError();
				}
			}
		}));
	}
	
	/// <summary>
	/// Both play calls send the same method and differ only in the game field.
	/// </summary>
	public void PlaySlot(string Username, string SessionID, Action<JSONNode> Completed, int Retries = 0) {
		var data = new Dictionary<string, string>();
		data.Add("method", "play");
		data.Add("game", "slot");
		data.Add("username", Username);
		data.Add("session", SessionID);
		
		StartCoroutine(GetData(data, (WebData) => {
			try {
				Completed(JSON.Parse(WebData));
			}
			catch(Exception e) {
				Debug.Log(WebData + " " + e.Message);
				if(WebData != string.Empty && Retries > 0) {
					PlaySlot(Username, SessionID, Completed, Retries - 1);
				}
				else {
					ConnectionError();
				}
			}
		}));
	}
	
	public void PlayWheel(string Username, string SessionID, Action<JSONNode> Completed, int Retries = 0) {
		var data = new Dictionary<string, string>();
		data.Add("method", "play");
		data.Add("game", "wheel");
		data.Add("username", Username);
		data.Add("session", SessionID);
		
		StartCoroutine(GetData(data, (WebData) => {
			try {
				Completed(JSON.Parse(WebData));
			}
			catch(Exception e) {
				Debug.Log(WebData + " " + e.Message);
				if(WebData != string.Empty && Retries > 0) {
					PlayWheel(Username, SessionID, Completed, Retries - 1);
				}
				else {
					ConnectionError();
				}
			}
		}));
	}
	
	public void Register(string Username, string Password, string Name, string Surname, string TelCode, string Tel, Action<JSONNode> Completed, int Retries = MaxRetries) {
		var data = new Dictionary<string, string>();
		data.Add("method", "register");
		data.Add("username", Username);
		data.Add("password", Password);
		data.Add("tel", Tel);
		data.Add("telcode", TelCode);
		data.Add("name", Name);
		data.Add("surname", Surname);
		
		StartCoroutine(GetData(data, (WebData) => {
			try {
				Completed(JSON.Parse(WebData));
			}
			catch(Exception e) {
				Debug.Log(WebData + " " + e.Message);
				if(WebData != string.Empty && Retries > 0) {
					Register(Username, Password, Name, Surname, TelCode, Tel, Completed, Retries - 1);
				}
				else {
					ConnectionError();
				}
			}
		}));
	}
	
	/// <summary>
	/// Sends only the method field, with no username or session.
	/// </summary>
	public void CityAndTowns(Action<JSONNode> Completed, int Retries = MaxRetries) {
		var data = new Dictionary<string, string>();
		data.Add("method", "citiesandtowns");
		
		StartCoroutine(GetData(data, (WebData) => {
			try {
				Completed(JSON.Parse(WebData));
			}
			catch(Exception e) {
				Debug.Log(WebData + " " + e.Message);
				if(WebData != string.Empty && Retries > 0) {
					CityAndTowns(Completed, Retries - 1);
				}
				else {
					ConnectionError();
				}
			}
		}));
	}

	/// <summary>
	/// Posts the address together with the session; City, Town and Address are sent as given and
	/// are not checked here.
	/// </summary>
	public void SetAddress(string Username, string Session, string City, string Town, string Address, Action<JSONNode> Completed, int Retries = MaxRetries) {
		var data = new Dictionary<string, string>();
		data.Add("method", "setaddress");
		data.Add("username", Username);
		data.Add("session", Session);
		data.Add("city", City);
		data.Add("town", Town);
		data.Add("address", Address);
		
		StartCoroutine(GetData(data, (WebData) => {
			try {
				Completed(JSON.Parse(WebData));
			}
			catch(Exception e) {
				Debug.Log(WebData + " " + e.Message);
				if(WebData != string.Empty && Retries > 0) {
					SetAddress(Username, Session, City, Town, Address, Completed, Retries - 1);
				}
				else {
					ConnectionError();
				}
			}
		}));
	}
	
	public void GetAddress(string Username, string Session, Action<JSONNode> Completed, int Retries = MaxRetries) {
		var data = new Dictionary<string, string>();
		data.Add("method", "getaddress");
		data.Add("username", Username);
		data.Add("session", Session);
		
		StartCoroutine(GetData(data, (WebData) => {
			try {
				Completed(JSON.Parse(WebData));
			}
			catch(Exception e) {
				Debug.Log(WebData + " " + e.Message);
				if(WebData != string.Empty && Retries > 0) {
					GetAddress(Username, Session, Completed, Retries - 1);
				}
				else {
					ConnectionError();
				}
			}
		}));
	}
	
	/// <summary>
	/// Trivia calls pass true as GetData's third argument, which sends them to TriviaUrl with the
	/// stored cookie. They carry no method field; each sets one distinct key instead (start, next,
	/// bonus, getbalance or answer).
	/// </summary>
	public void StartTrivia(string Username, string Session, Action<JSONNode> Completed, int Retries = MaxRetries) {
		var data = new Dictionary<string, string>();
		data.Add("start", "true");
		data.Add("username", Username);
		data.Add("session", Session);
		
		StartCoroutine(GetData(data, (WebData) => {
			try {
				Completed(JSON.Parse(WebData));
			}
			catch(Exception e) {
				Debug.Log(WebData + " " + e.Message);
				if(WebData != string.Empty && Retries > 0) {
					StartTrivia(Username, Session, Completed, Retries - 1);
				}
				else {
					ConnectionError();
				}
			}
		}, true));
	}
	
	public void GetNextTrivia(string Username, string Session, Action<JSONNode> Completed, int Retries = MaxRetries) {
		var data = new Dictionary<string, string>();
		data.Add("next", "true");
		data.Add("username", Username);
		data.Add("session", Session);
		
		StartCoroutine(GetData(data, (WebData) => {
			try {
				Completed(JSON.Parse(WebData));
			}
			catch(Exception e) {
				Debug.Log(WebData + " " + e.Message);
				if(WebData != string.Empty && Retries > 0) {
					GetNextTrivia(Username, Session, Completed, Retries - 1);
				}
				else {
					ConnectionError();
				}
			}
		}, true));
	}
	
	/// <summary>
	/// The joker number is sent as decimal text, and no range is checked here; TriviaAnswer sends
	/// its answer the same way.
	/// </summary>
	public void JokerTrivia(string Username, string Session, int joker, Action<JSONNode> Completed, int Retries = MaxRetries) {
		var data = new Dictionary<string, string>();
		data.Add("bonus", joker.ToString());
		data.Add("username", Username);
		data.Add("session", Session);
		
		StartCoroutine(GetData(data, (WebData) => {
			try {
				Completed(JSON.Parse(WebData));
			}
			catch(Exception e) {
				Debug.Log(WebData + " " + e.Message);
				if(WebData != string.Empty && Retries > 0) {
					JokerTrivia(Username, Session, joker, Completed, Retries - 1);
				}
				else {
					ConnectionError();
				}
			}
		}, true));
	}
	
	/// <summary>
	/// Sends the getbalance key, and the parsed reply goes to Completed unread.
	/// </summary>
	public void GetTimeTrivia(string Username, string Session, Action<JSONNode> Completed, int Retries = MaxRetries) {
		var data = new Dictionary<string, string>();
		data.Add("getbalance", "true");
		data.Add("username", Username);
		data.Add("session", Session);
		
		StartCoroutine(GetData(data, (WebData) => {
			try {
				Completed(JSON.Parse(WebData));
			}
			catch(Exception e) {
				Debug.Log(WebData + " " + e.Message);
				if(WebData != string.Empty && Retries > 0) {
					GetTimeTrivia(Username, Session, Completed, Retries - 1);
				}
				else {
					ConnectionError();
				}
			}
		}, true));
	}
	
	public void TriviaAnswer(string Username, string Session, int answer, Action<JSONNode> Completed, int Retries = MaxRetries) {
		var data = new Dictionary<string, string>();
		data.Add("answer", answer.ToString());
		data.Add("username", Username);
		data.Add("session", Session);
		
		StartCoroutine(GetData(data, (WebData) => {
			try {
				Completed(JSON.Parse(WebData));
			}
			catch(Exception e) {
				Debug.Log(WebData + " " + e.Message);
				if(WebData != string.Empty && Retries > 0) {
					TriviaAnswer(Username, Session, answer, Completed, Retries - 1);
				}
				else {
					ConnectionError();
				}
			}
		}, true));
	}
	
	/// <summary>
	/// count is sent as text with the bonus2token method; a zero or negative count is not rejected
	/// here.
	/// </summary>
	public void BuyToken(string Username, string Session, int count, Action<JSONNode> Completed, int Retries = 0) {
		var data = new Dictionary<string, string>();
		data.Add("method", "bonus2token");
		data.Add("count", count.ToString());
		data.Add("username", Username);
		data.Add("session", Session);
		
		StartCoroutine(GetData(data, (WebData) => {
			try {
				Completed(JSON.Parse(WebData));
			}
			catch(Exception e) {
				Debug.Log(WebData + " " + e.Message);
				if(WebData != string.Empty && Retries > 0) {
					BuyToken(Username, Session, count, Completed, Retries - 1);
				}
				else {
					ConnectionError();
				}
			}
		}));
	}

	/// <summary>
	/// Coroutine behind every call: it waits for the end of the current frame, posts Data as form
	/// fields and hands the reply text to Completed only when the request reports no error. A
	/// transport error skips Completed and goes straight to ConnectionError, so the per-call
	/// retries never apply to it.
	/// </summary>
	public IEnumerator GetData(Dictionary<string, string> Data, Action<string> Completed, bool trivia = false) {
		yield return new WaitForEndOfFrame();
		
		var form = new WWWForm();
		
		foreach(var data in Data) {
			form.AddField(data.Key, data.Value);
		}
		
		var headers = new Dictionary<string, string>();
		
		// The form's own headers, such as its content type, are copied into a fresh dictionary so
		// the Cookie header can be added without touching the form.
		foreach(var header in form.headers) {
			headers[header.Key] = header.Value;
		}
		
		
		string url = Url;
		
		if(trivia) {
			url = TriviaUrl;
			// Overwrites any Cookie entry copied from the form; on the first trivia call the value
			// sent is empty.
			headers["Cookie"] = cookie;
		}

		var www = new WWW(url, form.data, headers);
		yield return www;
		
		// Read before the error check, so even a failed trivia request can replace the stored
		// cookie.
		if(trivia && www.responseHeaders.ContainsKey("SET-COOKIE")) {
			cookie = www.responseHeaders["SET-COOKIE"];
		}
		
		// A clear error here means only that the transfer worked; an empty body still reaches
		// Completed, where the retry rule treats it as final.
		if(string.IsNullOrEmpty(www.error)) {
			Completed(www.text);
		}
		else {
			ConnectionError();
		}
		
		// Runs only after Completed or ConnectionError has returned, since both are called
		// synchronously above.
		www.Dispose();
	}

	/// <summary>
	/// Clears the busy flag, opens the scene manager, then shows the message; confirming it reloads
	/// the currently loaded scene, which drops any state held only in that scene.
	/// </summary>
	private void ConnectionError() {
		BusyManager.IsBusy = false;
		ManagerBase<SceneManager>.Instance.Open();
		MessageBox.Show("Sunucu ile bağlantınız kesildi. Lütfen tekrar deneyiniz.", () => {
			#pragma warning disable 618
			Application.LoadLevel(Application.loadedLevel);
			#pragma warning restore 618
		});
	}
}
