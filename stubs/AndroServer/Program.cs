// Заглушка сервера клиники для проверки клиента WinUI: настоящий сервер недоступен.
// Слушает http://localhost:22133/andro; филиалы, пользователи и таблицы читает из data.json и держит в памяти.
// Филиал запроса – заголовок Affiliate-Id, который передаёт клиент.
using System.Text.Json.Nodes;

JsonNode data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")))!;
WebApplication app = WebApplication.Create(args);
RouteGroupBuilder api = app.MapGroup("/andro");

JsonArray? Table(HttpRequest request, string name) =>
    data["Tables"]![request.Headers["Affiliate-Id"].ToString()]?[name] as JsonArray;

JsonNode WithoutPassword(JsonNode? row)
{
    JsonObject copy = row!.DeepClone().AsObject();
    copy.Remove("Password");
    return copy;
}

JsonNode? FindRow(JsonArray rows, string property, string? value) =>
    rows.FirstOrDefault(row => (string?)row![property] == value);

api.MapGet("/affiliates", () => data["Affiliates"]);

api.MapPost("/users/login", (HttpRequest request, JsonObject body) =>
{
    lock (data)
    {
        JsonNode? user = FindRow(Table(request, "users") ?? new JsonArray(), "Login", (string?)body["Login"]);
        bool authenticated = user != null && (string?)user["Password"] == (string?)body["Password"];
        return Results.Json(new JsonObject { ["IsAuthenticated"] = authenticated, ["User"] = authenticated ? WithoutPassword(user) : null });
    }
});

api.MapPost("/users/{id}/password", (HttpRequest request, string id, JsonObject body) =>
{
    lock (data)
    {
        JsonNode? user = FindRow(Table(request, "users") ?? new JsonArray(), "Id", id);
        if (user == null)
            return Results.NotFound("Пользователь не найден.");
        user["Password"] = (string?)body["Password"];
        return Results.Ok();
    }
});

api.MapGet("/tables/{name}", (HttpRequest request, string name) =>
{
    lock (data)
    {
        JsonArray? rows = Table(request, name);
        return rows == null ? Results.NotFound("Нет такой таблицы или филиала.") : Results.Json(new JsonArray(rows.Select(WithoutPassword).ToArray()));
    }
});

api.MapPut("/tables/{name}", (HttpRequest request, string name, JsonArray body) =>
{
    lock (data)
    {
        JsonArray? rows = Table(request, name);
        if (rows == null)
            return Results.NotFound("Нет такой таблицы или филиала.");
        JsonArray saved = new();
        foreach (JsonObject row in body.Select(WithoutPassword))
        {
            if (!Guid.TryParse((string?)row["Id"], out Guid id) || id == Guid.Empty)
                row["Id"] = Guid.NewGuid().ToString();
            else if (FindRow(rows, "Id", id.ToString())?["Password"] is JsonNode password)
                row["Password"] = password.DeepClone();
            saved.Add(row);
        }
        data["Tables"]![request.Headers["Affiliate-Id"].ToString()]![name] = saved;
        return Results.Ok();
    }
});

app.Run("http://localhost:22133");
