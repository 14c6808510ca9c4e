// Stand-in (stubs/): the API server's data, in memory, seeded from seed.json. Raising, lowering,
// messages and uploaded files change it as the real server would.
using Newtonsoft.Json;
using QUALARA.Core.Models.DTO;

namespace ServerStub;

public sealed class Seed
{
    [JsonProperty("company")] public Company Company { get; set; }
    [JsonProperty("emergency_phone_number")] public string EmergencyPhoneNumber { get; set; }
    [JsonProperty("sso_providers")] public Dictionary<string, string> SsoProviders { get; set; }
    [JsonProperty("locations")] public List<SeedLocation> Locations { get; set; }
    [JsonProperty("location_tags")] public List<LocationTag> LocationTags { get; set; }
    [JsonProperty("groups")] public List<Group> Groups { get; set; }
    [JsonProperty("accounts")] public List<Account> Accounts { get; set; }
    [JsonProperty("alert_types")] public List<SeedAlertType> AlertTypes { get; set; }
}

public sealed class Account
{
    [JsonProperty("password")] public string Password { get; set; }
    [JsonProperty("new_password_required")] public bool NewPasswordRequired { get; set; }
    /// <summary>Signs in through the company's identity provider; linked after the first SSO sign-in.</summary>
    [JsonProperty("sso")] public bool Sso { get; set; }
    [JsonProperty("user")] public User User { get; set; }
    [JsonIgnore] public bool SsoLinked { get; set; }
}

public sealed class SeedLocation : Location
{
    [JsonProperty("id")] public int Id { get; set; }
    [JsonProperty("name")] public string Name { get; set; }
    [JsonProperty("latitude")] public double? Latitude { get; set; }
    [JsonProperty("longitude")] public double? Longitude { get; set; }
}

public sealed class SeedAlertType : AlertType
{
    /// <summary>Posted into each new alert of this type as a system instruction message.</summary>
    [JsonProperty("instructions")] public string Instructions { get; set; }
}

/// <summary>A refusal the API answers with a status and {"detail": [message]}.</summary>
public sealed class Refusal(int status, string message) : Exception(message)
{
    public int Status { get; } = status;
}

public sealed class Store
{
    public const int SystemMessage = 1, E911Message = 2, FileMessage = 3, InstructionMessage = 5;

    private readonly object gate = new();
    private readonly List<Alert> alerts = new();
    private int nextId = 100;

    public Seed Data { get; }
    public Dictionary<string, (byte[] Bytes, string Type)> Files { get; } = new();

    public Store(string seedPath) => Data = JsonConvert.DeserializeObject<Seed>(File.ReadAllText(seedPath));

    public Account Account(string email) => Data.Accounts.FirstOrDefault(a => string.Equals(a.User.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));

    public User User(int id) => Data.Accounts.FirstOrDefault(a => a.User.Id == id)?.User ?? throw new Refusal(404, "User not found.");

    public string FullName(User user) => user.FirstName + " " + user.LastName;

    private bool InGroup(int groupId, int userId) => Data.Groups.Any(g => g.Id == groupId && g.UsersIds.Contains(userId));

    /// <summary>The alert types a user may raise: those of a sender group the user is in.</summary>
    public List<SeedAlertType> AlertTypesOf(int userId) => Data.AlertTypes.Where(t => InGroup(t.SenderGroupId, userId)).ToList();

    /// <summary>Users an alert concerns: its raiser and the members of its recipient groups.</summary>
    public IEnumerable<int> Concerned(Alert alert) => Data.Groups.Where(g => alert.AlertType.RecipientGroupsIds.Contains(g.Id)).SelectMany(g => g.UsersIds).Append(alert.RaisingUserId).Distinct();

    public Alert Alert(int id, int userId)
    {
        lock (gate)
        {
            var alert = alerts.FirstOrDefault(a => a.Id == id);
            return alert != null && Concerned(alert).Contains(userId) ? alert : throw new Refusal(404, "Alert not found.");
        }
    }

    public List<Alert> ActiveAlerts(int userId)
    {
        lock (gate) return alerts.Where(a => a.LoweredAt == null && Concerned(a).Contains(userId)).ToList();
    }

    public Alert Raise(int userId, RaiseAlertRequest request)
    {
        var user = User(userId);
        var type = Data.AlertTypes.FirstOrDefault(t => t.Id == request.AlertTypeId) ?? throw new Refusal(400, "Unknown alert type.");
        if (request.RaisingUserId != userId || !InGroup(type.SenderGroupId, userId))
            throw new Refusal(403, "You are not allowed to raise this alert.");
        if (type.LocationsIds?.Any() == true && (request.LocationId == null || !type.LocationsIds.Contains(request.LocationId.Value)))
            throw new Refusal(400, $"{type.Name} can only be raised at: {string.Join(", ", type.LocationsNames)}. Select your location in Settings.");

        var location = Data.Locations.FirstOrDefault(l => l.Id == request.LocationId);
        lock (gate)
        {
            var alert = new Alert
            {
                Id = nextId++,
                CreatedAt = DateTime.UtcNow,
                AlertType = type,
                AlertTypeId = type.Id,
                RaisingUserId = userId,
                RaisingUser = user,
                Latitude = request.Latitude ?? location?.Latitude,
                Longitude = request.Longitude ?? location?.Longitude,
                LocationTag = request.LocationTag,
                Location = location,
                EmergencyPhoneNumber = type.CallsE911 ? Data.EmergencyPhoneNumber : null,
                Messages = new List<Message>()
            };
            alerts.Add(alert);
            AddMessage(alert, null, SystemMessage, $"{type.Name} raised by {FullName(user)}.");
            if (!string.IsNullOrEmpty(type.Instructions)) AddMessage(alert, null, InstructionMessage, type.Instructions);
            if (type.CallsE911) AddMessage(alert, null, E911Message, $"Emergency services have not been called. Call {Data.EmergencyPhoneNumber} now and give your location.");
            return alert;
        }
    }

    public Alert Lower(int alertId, int userId)
    {
        var alert = Alert(alertId, userId);
        var user = User(userId);
        var allowed = (alert.RaisingUserId == userId && alert.AlertType.CanBeLoweredByRaisingUser) || user.PermissionLevel is 3 or 4;
        if (!allowed) throw new Refusal(403, "You are not allowed to end this alert.");
        lock (gate)
        {
            if (alert.LoweredAt != null) throw new Refusal(400, "This alert has already ended.");
            alert.LoweredAt = DateTime.UtcNow;
            alert.LoweringUser = user;
            alert.LoweringUserId = userId;
            AddMessage(alert, null, SystemMessage, $"Alert ended by {FullName(user)}.");
        }
        return alert;
    }

    public Message AddMessage(Alert alert, User user, int type, string text, string file = null)
    {
        lock (gate)
        {
            var message = new Message
            {
                Id = nextId++,
                AlertId = alert.Id,
                CreatedAt = DateTime.UtcNow,
                UserId = user?.Id,
                ParticipantId = user?.Id,
                ParticipantFullName = user == null ? "System" : FullName(user),
                UserPhoto = user?.PhotoSmall,
                MessageType = type,
                Text = text,
                File = file
            };
            ((List<Message>)alert.Messages).Add(message);
            return message;
        }
    }
}
