// Replacement for the app's chat server, which is not in the repo: a WebSocket relay at /chat for
// the users of the backend replacement's seed.json, with its state in memory.
// Start: dotnet run --project stubs/ChatServer -- --urls http://127.0.0.1:PORT  (the app: ws://127.0.0.1:PORT/chat)
// Frames are "chat " + JSON of a Footprints.ChatServer.ServerClient.Entities.Packet with $type names.
// Sign-in: a user id of seed.json (not disabled) with the access token of the setting ChatToken ("fake").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Footprints.ChatServer.Client.Models;
using Footprints.ChatServer.ServerClient.Entities;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

var seed = JsonConvert.DeserializeObject<Seed>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();
var hub = new Hub(seed.Users.Where(u => !u.Disabled).ToDictionary(u => u.Id), app.Configuration["ChatToken"] ?? "fake");

app.UseWebSockets();
app.Map("/chat", async (HttpContext c) =>
{
	if (!c.WebSockets.IsWebSocketRequest)
	{
		c.Response.StatusCode = 400;
		return;
	}
	await hub.Run(await c.WebSockets.AcceptWebSocketAsync());
});
// The server's own record: every message it took, with the last status reported.
app.MapGet("/messages", () => hub.Record());
app.Run();

class Seed
{
	public List<SeedUser> Users { get; set; }
}

class SeedUser
{
	public long Id { get; set; }
	public string FirstName { get; set; }
	public string LastName { get; set; }
	public string Email { get; set; }
	public bool Disabled { get; set; }
	public Friend ToFriend() => new Friend { FriendId = Id, Name = FirstName + " " + LastName, Email = Email, AvatarType = AvatarType.GravatarUrl };
}

/// <summary>Reads only the chat library's own types from $type names.</summary>
class LibraryBinder : DefaultSerializationBinder
{
	public override Type BindToType(string assemblyName, string typeName) =>
		assemblyName == typeof(Packet).Assembly.GetName().Name ? base.BindToType(assemblyName, typeName)
		: throw new JsonSerializationException("Type not allowed: " + typeName);
}

class Session
{
	public static readonly JsonSerializerSettings Json = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All, SerializationBinder = new LibraryBinder() };
	const string Name = "chat ";
	readonly WebSocket ws;
	Task tail = Task.CompletedTask;
	public long UserId;

	public Session(WebSocket ws) => this.ws = ws;

	/// <summary>Queues the frame; frames go out in order.</summary>
	public void Send(Packet p)
	{
		var bytes = Encoding.UTF8.GetBytes(Name + JsonConvert.SerializeObject(p, Json));
		lock (this)
			tail = tail.ContinueWith(_ => ws.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None)).Unwrap();
	}

	/// <summary>The next packet; null when the client closed. Frames of other names are skipped.</summary>
	public async Task<Packet> ReceiveAsync()
	{
		var buffer = new byte[8192];
		while (true)
		{
			var text = new MemoryStream();
			WebSocketReceiveResult r;
			do
			{
				r = await ws.ReceiveAsync(buffer, CancellationToken.None);
				if (r.MessageType == WebSocketMessageType.Close)
					return null;
				text.Write(buffer, 0, r.Count);
			} while (!r.EndOfMessage);
			var frame = Encoding.UTF8.GetString(text.ToArray());
			if (frame.StartsWith(Name))
				return JsonConvert.DeserializeObject<Packet>(frame.Substring(Name.Length), Json);
		}
	}

	public Task CloseAsync() => ws.State == WebSocketState.CloseReceived
		? ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None) : Task.CompletedTask;
}

class Hub
{
	class Entry
	{
		public ChatMessage Message;
		public MessageStatus Status;
	}

	readonly Dictionary<long, SeedUser> users;
	readonly string token;
	readonly Dictionary<long, Session> online = new Dictionary<long, Session>();
	// Per user: messages until the user reports them delivered, status reports until sent.
	readonly Dictionary<long, List<Packet>> pending = new Dictionary<long, List<Packet>>();
	readonly Dictionary<Guid, Entry> record = new Dictionary<Guid, Entry>();

	public Hub(Dictionary<long, SeedUser> users, string token)
	{
		this.users = users;
		this.token = token;
	}

	public async Task Run(WebSocket ws)
	{
		var s = new Session(ws);
		try
		{
			Packet p;
			while ((p = await s.ReceiveAsync()) != null)
				lock (this)
					Handle(s, p);
			await s.CloseAsync();
		}
		catch (Exception e) when (e is WebSocketException || e is JsonException)
		{
		}
		lock (this)
			if (s.UserId != 0 && online.TryGetValue(s.UserId, out var current) && current == s)
				online.Remove(s.UserId);
	}

	public object Record()
	{
		lock (this)
			return record.Values.OrderBy(e => e.Message.Timestamp).Select(e => new
			{
				e.Message.Id, e.Message.From, e.Message.To, e.Message.Text, HasImage = e.Message.Image != null, e.Message.Timestamp, Status = e.Status.ToString()
			}).ToList();
	}

	void Handle(Session s, Packet p)
	{
		if (p is Authenticate a)
		{
			var ok = a.AccessToken == token && users.ContainsKey(a.UserId);
			if (!ok)
			{
				s.Send(new AuthResult { Success = false, Error = "Unknown user or wrong access token." });
				return;
			}
			s.UserId = a.UserId;
			online[a.UserId] = s;
			var list = Pending(a.UserId);
			list.ForEach(s.Send);
			list.RemoveAll(x => x is StatusUpdate);
			// Last, so the client has the kept packets when its sign-in completes.
			s.Send(new AuthResult { Success = true });
			return;
		}
		if (s.UserId == 0)
			return;
		switch (p)
		{
			case FindUser f:
				var user = users.Values.FirstOrDefault(u => string.Equals(u.Email, f.Email?.Trim(), StringComparison.OrdinalIgnoreCase));
				s.Send(new UserFound { Email = f.Email, Friend = user?.ToFriend() });
				break;
			case ChatMessage m when users.ContainsKey(m.To):
				if (!record.ContainsKey(m.Id))
				{
					m.From = s.UserId;
					m.Sender = users[s.UserId].ToFriend();
					record[m.Id] = new Entry { Message = m, Status = MessageStatus.Dispatched };
					Pending(m.To).Add(m);
					if (online.TryGetValue(m.To, out var to))
						to.Send(m);
				}
				if (record[m.Id].Message.From == s.UserId)
					s.Send(new StatusUpdate { MessageId = m.Id, Status = MessageStatus.Dispatched });
				break;
			case StatusUpdate u when u.Status >= MessageStatus.Delivered && record.TryGetValue(u.MessageId, out var e) && e.Message.To == s.UserId:
				Pending(s.UserId).RemoveAll(x => x is ChatMessage c && c.Id == u.MessageId);
				if (u.Status <= e.Status)
					break;
				e.Status = u.Status;
				var report = new StatusUpdate { MessageId = u.MessageId, Status = u.Status };
				if (online.TryGetValue(e.Message.From, out var from))
					from.Send(report);
				else
					Pending(e.Message.From).Add(report);
				break;
		}
	}

	List<Packet> Pending(long userId)
	{
		if (!pending.TryGetValue(userId, out var list))
			pending[userId] = list = new List<Packet>();
		return list;
	}
}
