// Stands in for the company back end: the access directory and the company API at the paths URLHelper builds, served from its own SQLite data.
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

var builder = WebApplication.CreateBuilder(args);
builder.Configuration.AddEnvironmentVariables("BELRARO_SERVER_");
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
{
    builder.WebHost.UseUrls("http://127.0.0.1:5080");
}
var db = new Db(builder.Configuration["db"] ?? Path.Combine(AppContext.BaseDirectory, "data", "server.db"),
    builder.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
var app = builder.Build();

var routes = new Dictionary<string, Func<Req, IResult>>(StringComparer.OrdinalIgnoreCase);
var open = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "Ping", "Versioning", "Account/GetStatus" };

// Row-version pulls: rows newer than the asked version, oldest first; the LowestVersion call gives the start.
void Pull(string table, string lowest, Func<List<Dictionary<string, object>>, List<Dictionary<string, object>>> shape, params string[] paths)
{
    foreach (var path in paths)
    {
        routes[path] = r => Json(shape(db.Since(table, r.Rv)));
    }
    if (lowest != null)
    {
        routes[lowest + "/GetLowestVersion"] = r => Json(db.Lowest(table));
    }
}
void Rows(string table, string column, params string[] paths)
{
    foreach (var path in paths)
    {
        routes[path] = r => Json(column == null ? db.Query($"SELECT * FROM {Db.Q(table)}") : db.Query($"SELECT * FROM {Db.Q(table)} WHERE {Db.Q(column)} = $0", r.Q("id")));
    }
}
List<Dictionary<string, object>> Same(List<Dictionary<string, object>> rows) => rows;
List<Dictionary<string, object>> WithCategories(List<Dictionary<string, object>> forms)
{
    forms.ForEach(f => f["FormCategories"] = db.Query("SELECT c.* FROM FormFormCategory l JOIN FormCategory c ON c.Id = l.CategoryId WHERE l.FormId = $0 ORDER BY c.SortOrder", f["Id"]));
    return forms;
}
List<Dictionary<string, object>> WithMask(List<Dictionary<string, object>> questions)
{
    foreach (var q in questions)
    {
        var mask = db.Query("SELECT Min, Max FROM FormCategoryQuestionFieldMask WHERE QuestionId = $0", q["Id"]).FirstOrDefault();
        if (mask != null)
        {
            q["FormCategoryQuestionFieldMask"] = mask;
        }
    }
    return questions;
}

routes["Account/GetStatus"] = r => r.User == null ? Results.Unauthorized() : Results.StatusCode((int)HttpStatusCode.Accepted);
routes["Ping"] = r => Json(true);
routes["Versioning"] = r => Json(r.Company["ApiVersion"]);
routes["DashboardTilesSync/Get"] = r => Json(db.Query("SELECT * FROM DashboardTile ORDER BY SortOrder"));

Pull("Job", "JobSync", Same, "Job/GetJobs", "JobSync/GetJobs");
Pull("Form", "FormSync", WithCategories, "Form/GetForms", "FormSync/GetForms");
Pull("FormAnswerType", "FormAnswerValueTypeSync", Same, "FormAnswerValueType/GetFormAnswerValueTypes", "FormAnswerValueTypeSync/GetFormAnswerValueTypes");
Pull("FormCategory", "FormCategorySync", Same, "FormCategory/GetFormCategories", "FormCategorySync/GetFormCategories");
Pull("SystemUser", "SystemUserSync", Same, "SystemUser/GetAllUsers", "SystemUserSync/GetAllUsers");
Pull("UserForm", "UserFormSync", Same, "UserFormSync/GetUserFormsByRowVersion");
Pull("JobForm", "JobFormSync", Same, "JobForm/GetJobForms", "JobFormSync/GetJobForms");
Pull("FormCategoryQuestion", "FormCategoryQuestionSync", WithMask, "FormCategoryQuestionV2/GetQuestions", "FormCategoryQuestionSync/GetQuestions");
Pull("ListTable", "ListTableSync", Same, "ListTable/GetListTables", "ListTableSync/GetListTables");
Pull("ListTableItem", "ListTableItemSync", Same, "ListTableItemSync/GetListTableItems");
Pull("QuestionListTable", "QuestionListTableSync", Same, "QuestionListTable/GetQuestionListTables", "QuestionListTableSync/GetQuestionListTables");
Pull("FormCategoryQuestionQuery", "FormCategoryQuestionQuerySync", Same, "FormCategoryQuestionQuerySync/GetFormCategoryQuestionsQueryByRowVersion");
Pull("M_PERSONNEL", "PersonnelSync", Same, "PersonnelSync/GetAllPersonnel");
Pull("TableList", "TableListSync", Same, "TableList/GetTableLists", "TableListSync/GetTableLists");
Pull("QuestionTableList", "QuestionTableListSync", Same, "QuestionTableList/GetQuestionTableListEntries", "QuestionTableListSync/GetQuestionTableListEntries");
Pull("Vendor", "VendorSync", Same, "Vendor/GetVendors", "VendorSync/GetVendors");
Pull("JobVendor", "JobVendorSync", Same, "JobVendorSync/GetJobVendors");
Pull("QuestionAutoIncrement", "QuestionAutoIncrementSync", Same, "QuestionAutoIncrement/GetQuestionListTables", "QuestionAutoIncrementSync/GetQuestionListTables");
Pull("RouteGroup", "RouteGroup", Same, "RouteGroup/GetAll");
Pull("UserRouteGroup", "UserRouteGroup", Same, "UserRouteGroup/GetAll");

Rows("ListTableItem", "ListTableId", "ListTableItem/GetListTableItems", "ListTableItemV2/GetListTableItems");
Rows("JobVendor", "JobId", "JobVendor/GetJobVendors");
Rows("UserFormCategory", "UserFormId", "UserFormCategory/GetUserFormCategory");
Rows("UserFormCategory", null, "UserFormCategory/GetUserFormCategory_V2");
Rows("JobFormCategory", "JobFormId", "JobFormCategory/GetJobFormCategories");
Rows("JobFormCategory", null, "JobFormCategory/GetJobFormCategories_V2");
Rows("SystemFeature", null, "SystemFeature/GetFeatureInfo");
routes["UserForm/GetUserForms"] = r => Json(db.Query("SELECT f.* FROM UserForm f JOIN SystemUser u ON u.UserId = f.UserId WHERE u.UserName = $0 COLLATE NOCASE", r.Q("userName")));
routes["FormFormCategory/GetCategoryIds"] = r => Json(db.Query("SELECT CategoryId FROM FormFormCategory WHERE FormId = $0", r.Q("id")).Select(c => c["CategoryId"]));
routes["FormCategoryQuestion/GetFormCategoryQuestions"] = r => Json(WithMask(db.Query("SELECT * FROM FormCategoryQuestion WHERE FormCategoryId = $0", r.Q("id"))));
routes["FormCategoryQuestionQuery/GetFormCategoryQuestionsQuery"] = r => Json(db.Query(
    "SELECT q.* FROM FormCategoryQuestionQuery q JOIN FormCategoryQuestion c ON c.Id = q.FormCategoryQuestionsId WHERE c.FormCategoryId = $0", r.Q("id")));

// The client's SQL (settings, personnel, form references, max row versions) answered as a JSON string holding the rows.
routes["FormCategoryQuestionQueryResult/GetFormCategoryQuestionsQueryResultData"] = r =>
{
    try
    {
        return Json(JsonConvert.SerializeObject(db.RunQuery(r.Q("query"))));
    }
    catch (Exception e) when (e is Microsoft.Data.Sqlite.SqliteException or InvalidOperationException)
    {
        return Results.BadRequest(e.Message);
    }
};

// Dynamic lookup tables: TableList names them and gives their columns; entries go out as INSERT statements.
Dictionary<string, object> Dynamic(Req r) => db.Query("SELECT Name, Properties FROM TableList WHERE Name = $0", r.Q("tableName")).FirstOrDefault();
string Columns(Dictionary<string, object> table) =>
    string.Join(", ", ((string)table["Properties"]).Split(',').Select(p => p.Trim().Split(' ')[0]).Prepend("Id"));
string Values(IEnumerable<Dictionary<string, object>> rows) => string.Join(", ", rows.Select(row => "(" + string.Join(", ", row.Values.Select(Db.Literal)) + ")"));
routes["TableEntrySync/GetLowestVersion"] = r => Dynamic(r) is { } t ? Json(db.Lowest((string)t["Name"])) : Results.NotFound();
routes["TableEntrySync/GetTableEntry"] = r =>
{
    var t = Dynamic(r);
    if (t == null)
    {
        return Results.NotFound();
    }
    var rows = db.Raw($"SELECT {Columns(t)} FROM {Db.Q((string)t["Name"])} WHERE RwVersion > $0 ORDER BY RwVersion", r.Rv);
    var page = rows.Take(50).ToList();
    var insert = page.Count == 0 ? "" : $"INSERT INTO {t["Name"]} ({Columns(t)}) VALUES {Values(page)}";
    return Json(JsonConvert.SerializeObject(new { Total = rows.Count, Remaining = rows.Count - page.Count, InsertQuery = insert }));
};
routes["TableEntry/GetTableEntry"] = r =>
{
    var t = Dynamic(r);
    if (t == null)
    {
        return Results.NotFound();
    }
    var rows = db.Raw($"SELECT {Columns(t)} FROM {Db.Q((string)t["Name"])} ORDER BY RwVersion");
    var sql = rows.Select(row => $"INSERT INTO {t["Name"]} ({Columns(t)}) VALUES {Values(new[] { row })}").Prepend($"DELETE FROM {t["Name"]}");
    return Json(Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Join("##SQLEND##", sql))));
};

routes["AutoIncrementRequest/Post"] = r =>
{
    var next = db.Scalar("UPDATE QuestionAutoIncrement SET LastValue = COALESCE(LastValue, 0) + 1 WHERE QuestionId = $0 RETURNING LastValue", (long?)r.Json["QuestionAutoIncrementId"]);
    return next == null ? Results.NotFound() : Json(next);
};

// Submissions: the form with its categories and answers, then one post per file, then the finalize post.
// A repeated post (the client retries) finds the stored submission and answers the same.
long Store(Req r)
{
    var s = r.Json;
    var form = db.Scalar("SELECT FormId FROM Submission WHERE UserName = $0 AND MobileId = $1 AND DateCreatedMobile = $2 AND Token IS $3",
        r.User, (long?)s["Id"], (string)s["DateCreatedMobile"], (string)s["Token"]);
    if (form != null)
    {
        return (long)form;
    }
    var id = (long)db.Scalar("INSERT INTO Submission (UserName, MobileId, DateCreatedMobile, Token, EntityId, EntityType, IsFinalized, Payload) VALUES ($0, $1, $2, $3, $4, $5, 0, $6) RETURNING FormId",
        r.User, (long?)s["Id"], (string)s["DateCreatedMobile"], (string)s["Token"], (long?)s["EntityId"], (string)s["EntityType"], r.Body);
    foreach (var c in s["FormSubmissionCategories"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
    {
        var web = db.Scalar("INSERT INTO SubmissionCategory (FormId, MobileCategoryId, OriginalCategoryId, Name, Token) VALUES ($0, $1, $2, $3, $4) RETURNING WebCategoryId",
            id, (long?)c["Id"], (long?)c["OriginalCategoryId"], (string)c["Name"], (string)c["Token"]);
        foreach (var q in c["FormSubmissionQuestions"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
        {
            db.Exec("INSERT INTO SubmissionAnswer VALUES ($0, $1, $2, $3, $4, $5, $6)", id, web, (long?)q["OriginalFormCategoryQuestionServerId"], (string)q["Token"],
                (string)q["Question"], (string)q.SelectToken("FormSubmissionAnswer.AnswerValueType"), (string)q.SelectToken("FormSubmissionAnswer.AnswerValue"));
        }
    }
    return id;
}
IResult Association(Req r)
{
    var form = Store(r);
    return Json(new { FormId = form, Categories = db.Query("SELECT MobileCategoryId, WebCategoryId FROM SubmissionCategory WHERE FormId = $0 ORDER BY WebCategoryId", form) });
}
IResult Upload(Req r)
{
    var q = r.Json;
    var form = (long?)q.SelectToken("FormSubmissionCategory.FormSubmissionId");
    if (db.Scalar("SELECT 1 FROM Submission WHERE FormId = $0 AND UserName = $1", form, r.User) == null)
    {
        return Json(false);
    }
    db.Exec("INSERT INTO SubmissionFile VALUES ($0, $1, $2, $3, $4, $5, $6, $7)", form, (long?)q["FormSubmissionCategoryId"], (long?)q["Id"], (long?)q["OriginalFormCategoryQuestionServerId"],
        (string)q.SelectToken("FormSubmissionAnswer.AnswerValueType"), (long?)q["FileCount"], (bool?)q["FinalizeQuestionImages"] ?? false, (string)q.SelectToken("FormSubmissionAnswer.AnswerValue"));
    return Json(true);
}
IResult Finalize(Req r) => Json(db.Exec("UPDATE Submission SET IsFinalized = 1 WHERE FormId = $0 AND UserName = $1", (long?)r.Json["Id"], r.User) > 0);
routes["FormSubmission/Post"] = r => Json(Store(r));
routes["UpdatedFormSubmission/Post"] = routes["V2/UpdatedFormSubmission/Post"] = Association;
routes["UpdatedFormSubmissionImage/Post"] = routes["UpdatedFormSubmissionImageV2/Post"] = Upload;
routes["UpdatedFinalizeFormSubmission/Post"] = routes["V2/UpdatedFinalizeFormSubmission/Post"] = Finalize;

// Inventory: reference tables by row version; headers and details of the asking user, each device told what it has not yet confirmed.
string Inventory(Req r) => r.Q("tableName") is var t && t.StartsWith("InvMobile_") && db.HasTable(t) ? t : null;
routes["InventorySync/GetLowestRowVersion"] = r => Inventory(r) is { } t ? Json(db.Lowest(t)) : Results.NotFound();
routes["InventorySync/GetTableData"] = r => Inventory(r) is { } t ? Json(db.Since(t, r.Rv)) : Results.NotFound();
const string Mine = "(UserIdAssignedTo = $0 OR UserIdCurrentUser = $0 OR UserIdCreated = $0 OR UserIdRequester = $0)";
var pending = new Dictionary<string, string>
{
    ["InvMobile_Header"] = $"FROM InvMobile_Header WHERE {Mine}",
    ["InvMobile_HeaderDetails"] = $"FROM InvMobile_HeaderDetails WHERE InvMobile_HeaderId IN (SELECT InvMobile_HeaderId FROM InvMobile_Header WHERE {Mine})"
};
long Mark(Req r, string table) => (long?)db.Scalar("SELECT Mark FROM DeviceMark WHERE DeviceId = $0 AND UserId = $1 AND TableName = $2", r.Q("deviceId"), r.Q("userId"), table) ?? 0;
IResult Pending(Req r, string table) => Json(db.Query($"SELECT * {pending[table]} AND RwVersion > $1 AND RwVersion NOT IN (SELECT Mark FROM Pushed WHERE DeviceId = $2) ORDER BY RwVersion",
    r.Q("userId"), Mark(r, table), r.Q("deviceId")));
void Push(Req r, string table, string key, JObject row) => db.Exec("INSERT INTO Pushed VALUES ($0, $1)", r.Q("deviceId"), db.Upsert(table, key, row));
IResult Confirm(Req r, string table)
{
    db.Exec("DELETE FROM DeviceMark WHERE DeviceId = $0 AND UserId = $1 AND TableName = $2", r.Q("deviceId"), r.Q("userId"), table);
    db.Exec($"INSERT INTO DeviceMark SELECT $1, $0, $2, COALESCE(MAX(RwVersion), 0) {pending[table]}", r.Q("userId"), r.Q("deviceId"), table);
    return Json(true);
}
routes["InvMobileHeader/GetAll"] = r => Pending(r, "InvMobile_Header");
routes["InvMobileHeaderDetails/GetAll"] = r => Pending(r, "InvMobile_HeaderDetails");
routes["InvMobileHeader/ProcessComplete"] = r => Confirm(r, "InvMobile_Header");
routes["InvMobileHeaderDetails/ProcessComplete"] = r => Confirm(r, "InvMobile_HeaderDetails");
routes["InvMobileHeader/InsertOrUpdate"] = r =>
{
    var header = r.Json;
    var id = (string)header["InvMobile_HeaderId"];
    if (string.IsNullOrEmpty(id))
    {
        return Json(Array.Empty<string>());
    }
    Push(r, "InvMobile_Header", "InvMobile_HeaderId", header);
    return Json(new[] { id });
};
routes["InvMobileHeaderDetails/InsertOrUpdate"] = r => Json(((JArray)Db.Parse(r.Body)).Children<JObject>()
    .Where(d => !string.IsNullOrEmpty((string)d["InvMobile_HeaderDetailsId"]) && db.Scalar("SELECT 1 FROM InvMobile_Header WHERE InvMobile_HeaderId = $0", (string)d["InvMobile_HeaderId"]) != null)
    .Select(d =>
    {
        Push(r, "InvMobile_HeaderDetails", "InvMobile_HeaderDetailsId", d);
        return (string)d["InvMobile_HeaderDetailsId"];
    }).ToList());
routes["InvMobileHeader/ProcessPushComplete"] = r => Json(db.Exec("UPDATE InvMobile_Header SET DateSubmitted = COALESCE(DateSubmitted, $1) WHERE InvMobile_HeaderId = $0",
    r.Q("headerId"), DateTime.UtcNow.ToString("s")) > 0);
routes["InvMobileHeaderDetails/ProcessPushComplete"] = r => Json(db.Scalar("SELECT 1 FROM InvMobile_HeaderDetails WHERE InvMobile_HeaderId = $0", r.Q("headerId")) != null);
routes["InvMobileImages/Insert"] = r =>
{
    var image = r.Json;
    if (string.IsNullOrEmpty((string)image["InvMobile_ImagesId"]))
    {
        image["InvMobile_ImagesId"] = Guid.NewGuid().ToString();
    }
    db.Upsert("InvMobile_Images", "InvMobile_ImagesId", image);
    return Json(new[] { (string)image["InvMobile_ImagesId"] });
};

// The access directory: an access code gives the company's record with its API address on this server.
app.MapGet("/api/V3/Client/GetWithVersion", (HttpContext ctx) =>
{
    lock (db)
    {
        var client = db.Query("SELECT Id, IsActive, Name, ApiPath AS Url, AppVersion, MobileAppVersion, MinimumMobileVersion, AppExpiryDate FROM Client " +
            "WHERE AccessCode = $0 COLLATE NOCASE AND IsActive", ctx.Request.Query["accessCode"].ToString()).FirstOrDefault();
        if (client == null)
        {
            return Results.NotFound();
        }
        client["Url"] = $"{ctx.Request.Scheme}://{ctx.Request.Host}/{client["Url"]}";
        return Json(client);
    }
});

foreach (var company in db.Query("SELECT * FROM Client"))
{
    app.Map("/" + company["ApiPath"] + "{**path}", async (HttpContext ctx, string path) =>
    {
        var body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
        if (!routes.TryGetValue(path ?? "", out var run))
        {
            return Results.NotFound();
        }
        lock (db)
        {
            var user = db.User(ctx.Request.Headers.Authorization);
            return user == null && !open.Contains(path) ? Results.Unauthorized() : run(new Req(ctx, body, user, company));
        }
    });
}

// For tests: change a user's password, as an administrator would on the company's site.
app.MapPost("/admin/password", async (HttpContext ctx) =>
{
    if (!IPAddress.IsLoopback(ctx.Connection.RemoteIpAddress))
    {
        return Results.StatusCode((int)HttpStatusCode.Forbidden);
    }
    var change = (JObject)Db.Parse(await new StreamReader(ctx.Request.Body).ReadToEndAsync());
    lock (db)
    {
        return db.Exec("UPDATE Account SET Password = $1 WHERE UserName = $0 COLLATE NOCASE", (string)change["UserName"], (string)change["Password"]) > 0 ? Results.Ok() : Results.NotFound();
    }
});

app.Run();

static IResult Json(object value) => Results.Content(JsonConvert.SerializeObject(value), "application/json");

record Req(HttpContext Ctx, string Body, string User, Dictionary<string, object> Company)
{
    public string Q(string name) => Ctx.Request.Query[name].ToString();

    public long Rv => long.TryParse(Q("rowVersion"), out var v) ? v : 0;

    public JObject Json => (JObject)Db.Parse(Body);
}
