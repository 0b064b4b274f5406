/*
 * Runs public static methods of three logic classes by reflection over HTTP. A POST to
 * /{class}/{method} picks the class by exact name. It then takes the first overload whose required
 * inputs all appear in the JSON body and whose parameters cover every body property. The values
 * become arguments, DataTable rows take their states from a marker column, and the result plus any
 * ref or out values return as one JSON object.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Service.PMModuleLogic;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// The service's start: sets the connection string, then answers POST /{class}/{method} by calling
// the public static method whose parameter names match the JSON body's property names.
WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
WebApplication app = builder.Build();
DataManager.ConnectionString = app.Configuration["ConnectionString"];
// The plant's servers run in Chinese: dates the code turns into text (DateTime.ToString()) read as yyyy/M/d H:mm:ss.
CultureInfo.DefaultThreadCurrentCulture = CultureInfo.GetCultureInfo("zh-CN");

Type[] classes = { typeof(PMModuleLogic), typeof(PMModuleLogicDAL), typeof(PMModuleLogicNew) };
JsonSerializer serializer = JsonSerializer.CreateDefault();

app.MapPost("/{cls}/{method}", async (string cls, string method, HttpRequest request) =>
{
    // Class names match case-sensitively; an unknown class leaves type null, so target is null and
    // the caller gets 404.
    Type type = classes.FirstOrDefault(t => t.Name == cls);
    string body = await new StreamReader(request.Body).ReadToEndAsync();
    // An empty body can match only methods whose parameters are all out or have defaults.
    JObject input = string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
    MethodInfo target = type?.GetMethods(BindingFlags.Public | BindingFlags.Static)
        .FirstOrDefault(m => m.Name == method
            && m.GetParameters().Where(p => !p.IsOut && !p.HasDefaultValue).All(p => input.GetValue(p.Name, StringComparison.OrdinalIgnoreCase) != null)
            && input.Properties().All(j => m.GetParameters().Any(p => string.Equals(p.Name, j.Name, StringComparison.OrdinalIgnoreCase))));
    if (target == null)
    {
        return Results.NotFound(cls + "." + method + "(" + string.Join(", ", input.Properties().Select(p => p.Name)) + ")");
    }
    ParameterInfo[] parameters = target.GetParameters();
    // Out slots start null, ref values convert to the referenced type, and missing optional
    // parameters take their defaults: {"id":3} for M(int id, int n = 5) gives [3, 5].
    object[] arguments = parameters
        .Select(p => p.IsOut ? null : input.GetValue(p.Name, StringComparison.OrdinalIgnoreCase) is JToken value ? value.ToObject(p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType, serializer) : p.DefaultValue)
        .ToArray();
    // A row of a DataTable comes Added unless it carries "RowState": "Modified" or "Unchanged"; that property is no column.
    foreach (DataTable table in arguments.OfType<DataTable>().Where(t => t.Columns.Contains("RowState")))
    {
        foreach (DataRow row in table.Rows.Cast<DataRow>().Where(r => r["RowState"] is "Modified" or "Unchanged"))
        {
            // The row goes from Added to Unchanged first, because SetModified works only on
            // Unchanged rows.
            row.AcceptChanges();
            if (row["RowState"] is "Modified")
            {
                row.SetModified();
            }
        }
        // Removed before invoking, so the called method never sees the marker column.
        table.Columns.Remove("RowState");
    }
    try
    {
        object result = target.Invoke(null, arguments);
        JObject answer = new JObject { ["result"] = result == null ? JValue.CreateNull() : JToken.FromObject(result, serializer) };
        for (int i = 0; i < parameters.Length; i++)
        {
            if (parameters[i].ParameterType.IsByRef)
            {
                // Out and ref values are returned under their parameter names beside result.
                answer[parameters[i].Name] = arguments[i] == null ? JValue.CreateNull() : JToken.FromObject(arguments[i], serializer);
            }
        }
        return Results.Content(answer.ToString(), "application/json");
    }
    catch (TargetInvocationException ex)
    {
        // Only exceptions thrown inside the invoked method land here; their innermost message goes
        // out with status 500.
        return Results.Text(ex.GetBaseException().Message, "text/plain", null, 500);
    }
});

app.Run();
