// A stand-in for a MongoDB server, for this library's tests and example; not MongoDB itself. It keeps
// its databases in memory until it stops, and carries out only what MongoDB.Driver sends for the
// library's calls: the OP_QUERY handshake, then OP_MSG with the commands hello/isMaster, insert, find,
// update, delete, findAndModify, distinct and aggregate as CountDocuments sends it.
using System.Net;
using System.Net.Sockets;
using System.Text;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace MongoServer;

public sealed class StandInMongoServer : IDisposable
{
    private readonly TcpListener listener;
    private readonly Dictionary<string, List<BsonDocument>> collections = new();
    private readonly object gate = new();
    private int lastRequestId;

    /// <summary>
    /// Listens on 127.0.0.1 at the given port; 0 takes a free one, which Port then tells.
    /// </summary>
    public StandInMongoServer(int port)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        _ = AcceptAsync();
    }

    public int Port { get; }

    public void Dispose() => listener.Stop();

    private async Task AcceptAsync()
    {
        while (true)
        {
            TcpClient client;
            try { client = await listener.AcceptTcpClientAsync(); }
            catch (Exception e) when (e is SocketException or ObjectDisposedException) { return; }
            _ = ServeAsync(client);
        }
    }

    private async Task ServeAsync(TcpClient client)
    {
        using (client)
        {
            var stream = client.GetStream();
            var header = new byte[16];
            try
            {
                while (true)
                {
                    await stream.ReadExactlyAsync(header);
                    int requestId = BitConverter.ToInt32(header, 4), opCode = BitConverter.ToInt32(header, 12);
                    var body = new byte[BitConverter.ToInt32(header, 0) - 16];
                    await stream.ReadExactlyAsync(body);
                    byte[] reply = opCode switch
                    {
                        2004 => ReplyToQuery(body, requestId),
                        2013 => ReplyToMessage(body, requestId),
                        _ => throw new IOException($"Unsupported opcode {opCode}")
                    };
                    await stream.WriteAsync(reply);
                }
            }
            catch (Exception e) when (e is IOException or EndOfStreamException or ObjectDisposedException) { }
        }
    }

    /// <summary>
    /// OP_QUERY, sent only for the handshake: flags, collection name, skip, count, then the command.
    /// Answered with OP_REPLY: flags, cursor id and starting point 0, one document.
    /// </summary>
    private byte[] ReplyToQuery(byte[] body, int requestId)
    {
        int offset = Array.IndexOf(body, (byte)0, 4) + 9;
        var command = ReadDocument(body, ref offset);
        var prefix = new byte[20];
        BitConverter.TryWriteBytes(prefix.AsSpan(16), 1);
        return Frame(requestId, 1, prefix, Run(command));
    }

    /// <summary>
    /// OP_MSG: flag bits, a kind-0 body and kind-1 document sequences, which join the body as arrays.
    /// </summary>
    private byte[] ReplyToMessage(byte[] body, int requestId)
    {
        int offset = 4, end = (body[0] & 1) == 1 ? body.Length - 4 : body.Length;
        var command = new BsonDocument();
        var sequences = new BsonDocument();
        while (offset < end)
        {
            if (body[offset++] == 0)
            {
                command = ReadDocument(body, ref offset);
                continue;
            }
            int sectionEnd = offset + BitConverter.ToInt32(body, offset);
            int nameEnd = Array.IndexOf(body, (byte)0, offset + 4);
            var documents = new BsonArray();
            for (int next = nameEnd + 1; next < sectionEnd;)
            {
                documents.Add(ReadDocument(body, ref next));
            }
            sequences[Encoding.UTF8.GetString(body, offset + 4, nameEnd - offset - 4)] = documents;
            offset = sectionEnd;
        }
        command.Merge(sequences);
        return Frame(requestId, 2013, new byte[5], Run(command));
    }

    private byte[] Frame(int responseTo, int opCode, byte[] prefix, BsonDocument reply)
    {
        var document = reply.ToBson();
        var message = new byte[16 + prefix.Length + document.Length];
        BitConverter.TryWriteBytes(message.AsSpan(0), message.Length);
        BitConverter.TryWriteBytes(message.AsSpan(4), Interlocked.Increment(ref lastRequestId));
        BitConverter.TryWriteBytes(message.AsSpan(8), responseTo);
        BitConverter.TryWriteBytes(message.AsSpan(12), opCode);
        prefix.CopyTo(message, 16);
        document.CopyTo(message, 16 + prefix.Length);
        return message;
    }

    private static BsonDocument ReadDocument(byte[] bytes, ref int offset)
    {
        int length = BitConverter.ToInt32(bytes, offset);
        var document = BsonSerializer.Deserialize<BsonDocument>(bytes[offset..(offset + length)]);
        offset += length;
        return document;
    }

    private BsonDocument Run(BsonDocument command)
    {
        string name = command.GetElement(0).Name;
        try
        {
            lock (gate)
            {
                return name switch
                {
                    "hello" or "isMaster" or "ismaster" => new BsonDocument
                    {
                        { "helloOk", true }, { "isWritablePrimary", true }, { "minWireVersion", 0 },
                        { "maxWireVersion", 21 }, { "logicalSessionTimeoutMinutes", 30 }, { "ok", 1 }
                    },
                    "insert" => Insert(command, Collection(command)),
                    "find" => Find(command, Collection(command)),
                    "update" => Update(command, Collection(command)),
                    "delete" => Delete(command, Collection(command)),
                    "findAndModify" => FindAndModify(command, Collection(command)),
                    "distinct" => Distinct(command, Collection(command)),
                    "aggregate" => Aggregate(command, Collection(command)),
                    _ => Error(59, "CommandNotFound", $"no such command: '{name}'")
                };
            }
        }
        catch (NotSupportedException e)
        {
            return Error(2, "BadValue", e.Message);
        }
    }

    private static BsonDocument Error(int code, string codeName, string message) =>
        new() { { "ok", 0 }, { "errmsg", message }, { "code", code }, { "codeName", codeName } };

    private static string Namespace(BsonDocument command) => $"{command["$db"]}.{command[0]}";

    private List<BsonDocument> Collection(BsonDocument command)
    {
        string name = Namespace(command);
        if (!collections.TryGetValue(name, out var collection))
        {
            collections[name] = collection = new List<BsonDocument>();
        }
        return collection;
    }

    private static BsonDocument Cursor(BsonDocument command, IEnumerable<BsonDocument> batch) => new()
    {
        { "cursor", new BsonDocument { { "firstBatch", new BsonArray(batch) }, { "id", 0L }, { "ns", Namespace(command) } } },
        { "ok", 1 }
    };

    private static BsonDocument Insert(BsonDocument command, List<BsonDocument> collection)
    {
        int inserted = 0;
        var errors = new BsonArray();
        var documents = command["documents"].AsBsonArray;
        for (int index = 0; index < documents.Count; index++)
        {
            var document = documents[index].AsBsonDocument;
            if (!document.Contains("_id"))
            {
                document.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
            }
            if (collection.Any(stored => Compare(stored["_id"], document["_id"]) == 0))
            {
                errors.Add(new BsonDocument
                {
                    { "index", index }, { "code", 11000 },
                    { "errmsg", $"E11000 duplicate key error collection: {Namespace(command)} index: _id_ dup key: {{ _id: {document["_id"]} }}" }
                });
                if (command.GetValue("ordered", true).ToBoolean()) break;
                continue;
            }
            collection.Add(document);
            inserted++;
        }
        var reply = new BsonDocument("n", inserted);
        if (errors.Count > 0) reply["writeErrors"] = errors;
        reply["ok"] = 1;
        return reply;
    }

    private static BsonDocument Find(BsonDocument command, List<BsonDocument> collection)
    {
        var found = Sort(Matching(collection, command.GetValue("filter", new BsonDocument())), command.GetValue("sort", null));
        int limit = Math.Abs(command.GetValue("limit", 0).ToInt32());
        if (limit > 0) found = found.Take(limit);
        var projection = command.GetValue("projection", null) as BsonDocument;
        return Cursor(command, found.Select(document => Project(document, projection)));
    }

    /// <summary>
    /// Each statement changes its first match, or all with multi; with upsert and no match, it
    /// inserts the update applied to a new document, whose _id is made when the update has none.
    /// </summary>
    private static BsonDocument Update(BsonDocument command, List<BsonDocument> collection)
    {
        int matched = 0, modified = 0;
        var upserted = new BsonArray();
        var statements = command["updates"].AsBsonArray;
        for (int index = 0; index < statements.Count; index++)
        {
            var statement = statements[index].AsBsonDocument;
            var update = statement["u"].AsBsonDocument;
            var matches = Matching(collection, statement["q"]);
            if (!statement.GetValue("multi", false).ToBoolean()) matches = matches.Take(1);
            int found = 0;
            foreach (var document in matches)
            {
                found++;
                if (Apply(document, update)) modified++;
            }
            matched += found;
            if (found == 0 && statement.GetValue("upsert", false).ToBoolean())
            {
                var document = new BsonDocument("_id", update.GetValue("_id", ObjectId.GenerateNewId()));
                Apply(document, update);
                collection.Add(document);
                upserted.Add(new BsonDocument { { "index", index }, { "_id", document["_id"] } });
                matched++;
            }
        }
        var reply = new BsonDocument { { "n", matched }, { "nModified", modified } };
        if (upserted.Count > 0) reply["upserted"] = upserted;
        reply["ok"] = 1;
        return reply;
    }

    private static BsonDocument Delete(BsonDocument command, List<BsonDocument> collection)
    {
        int deleted = 0;
        foreach (var statement in command["deletes"].AsBsonArray.Select(s => s.AsBsonDocument))
        {
            var matches = Matching(collection, statement["q"]);
            if (statement["limit"].ToInt32() == 1) matches = matches.Take(1);
            deleted += matches.ToList().Count(collection.Remove);
        }
        return new BsonDocument { { "n", deleted }, { "ok", 1 } };
    }

    /// <summary>
    /// Applies the update to the first match and returns that document as it was before.
    /// </summary>
    private static BsonDocument FindAndModify(BsonDocument command, List<BsonDocument> collection)
    {
        var document = Sort(Matching(collection, command.GetValue("query", new BsonDocument())), command.GetValue("sort", null)).FirstOrDefault();
        var before = document?.DeepClone() ?? BsonNull.Value;
        if (document != null) Apply(document, command["update"].AsBsonDocument);
        return new BsonDocument { { "value", before }, { "ok", 1 } };
    }

    private static BsonDocument Distinct(BsonDocument command, List<BsonDocument> collection)
    {
        var values = new BsonArray();
        foreach (var document in Matching(collection, command.GetValue("query", new BsonDocument())))
        {
            if (document.TryGetValue(command["key"].AsString, out var value) && !values.Any(v => Compare(v, value) == 0))
            {
                values.Add(value);
            }
        }
        return new BsonDocument { { "values", values }, { "ok", 1 } };
    }

    /// <summary>
    /// The stages $match, and $group with a constant _id and $sum of a number: one group of all the
    /// documents that reach it, or none when no document does.
    /// </summary>
    private static BsonDocument Aggregate(BsonDocument command, List<BsonDocument> collection)
    {
        List<BsonDocument> documents = collection;
        foreach (var stage in command["pipeline"].AsBsonArray.Select(s => s.AsBsonDocument.GetElement(0)))
        {
            var spec = stage.Value.AsBsonDocument;
            if (stage.Name == "$match")
            {
                documents = Matching(documents, spec).ToList();
            }
            else if (stage.Name == "$group" && !(spec["_id"] is BsonString key && key.Value.StartsWith('$')))
            {
                var group = new BsonDocument("_id", spec["_id"]);
                foreach (var field in spec.Where(e => e.Name != "_id"))
                {
                    var accumulator = field.Value.AsBsonDocument.GetElement(0);
                    if (accumulator.Name != "$sum" || !accumulator.Value.IsNumeric) throw new NotSupportedException($"Unsupported accumulator in {field.Name}");
                    group[field.Name] = documents.Count * accumulator.Value.ToInt32();
                }
                documents = documents.Count == 0 ? documents : new List<BsonDocument> { group };
            }
            else
            {
                throw new NotSupportedException($"Unsupported pipeline stage: {stage.Name}");
            }
        }
        return Cursor(command, documents);
    }

    private static IEnumerable<BsonDocument> Matching(IEnumerable<BsonDocument> documents, BsonValue filter) =>
        documents.Where(document => Matches(document, filter.AsBsonDocument));

    /// <summary>
    /// A missing field counts as null: it equals null, is matched by $ne and $nin, and $gt never
    /// matches it; $gt compares only values of one type, numbers being one.
    /// </summary>
    private static bool Matches(BsonDocument document, BsonDocument filter) => filter.All(element => element.Name switch
    {
        "$and" => element.Value.AsBsonArray.All(f => Matches(document, f.AsBsonDocument)),
        "$or" => element.Value.AsBsonArray.Any(f => Matches(document, f.AsBsonDocument)),
        _ when element.Value is BsonDocument operators && operators.Names.FirstOrDefault()?.StartsWith('$') == true =>
            operators.All(o => Test(Field(document, element.Name), o)),
        _ => Compare(Field(document, element.Name), element.Value) == 0
    });

    private static bool Test(BsonValue value, BsonElement condition) => condition.Name switch
    {
        "$ne" => Compare(value, condition.Value) != 0,
        "$gt" => value.CompareTypeTo(condition.Value) == 0 && Compare(value, condition.Value) > 0,
        "$in" => condition.Value.AsBsonArray.Any(v => Compare(value, v) == 0),
        "$nin" => !condition.Value.AsBsonArray.Any(v => Compare(value, v) == 0),
        _ => throw new NotSupportedException($"unknown operator: {condition.Name}")
    };

    private static BsonValue Field(BsonDocument document, string name) => document.GetValue(name, BsonNull.Value);

    /// <summary>
    /// MongoDB's order: by type first (null lowest, numbers as one type), then by value; strings
    /// compare by code unit, not by culture.
    /// </summary>
    private static int Compare(BsonValue a, BsonValue b) =>
        a is BsonString x && b is BsonString y ? string.CompareOrdinal(x.Value, y.Value) : a.CompareTo(b);

    private static IEnumerable<BsonDocument> Sort(IEnumerable<BsonDocument> documents, BsonValue? sort)
    {
        if (sort is not BsonDocument keys) return documents;
        return documents.Order(Comparer<BsonDocument>.Create((a, b) =>
        {
            foreach (var key in keys)
            {
                int order = Compare(Field(a, key.Name), Field(b, key.Name));
                if (order != 0) return key.Value.ToInt32() < 0 ? -order : order;
            }
            return 0;
        }));
    }

    /// <summary>
    /// Includes the fields named with a true value (and _id unless it is 0), or excludes those
    /// named with 0.
    /// </summary>
    private static BsonDocument Project(BsonDocument document, BsonDocument? projection)
    {
        if (projection == null || projection.ElementCount == 0) return document;
        bool keepId = projection.GetValue("_id", true).ToBoolean();
        bool including = projection.Any(e => e.Name != "_id" && e.Value.ToBoolean());
        return new BsonDocument(document.Where(e => e.Name == "_id" ? keepId : projection.Contains(e.Name) == including));
    }

    /// <summary>
    /// A replacement keeps the document's _id and takes every other field from the update; $set
    /// and $unset change the fields they name. Tells whether the document changed.
    /// </summary>
    private static bool Apply(BsonDocument document, BsonDocument update)
    {
        var before = document.DeepClone();
        if (update.Names.All(name => !name.StartsWith('$')))
        {
            var id = document["_id"];
            document.Clear();
            document.Add("_id", id).AddRange(update.Where(e => e.Name != "_id"));
        }
        foreach (var operation in update.Where(e => e.Name.StartsWith('$')))
        {
            foreach (var field in operation.Value.AsBsonDocument)
            {
                if (operation.Name == "$set") document[field.Name] = field.Value;
                else if (operation.Name == "$unset") document.Remove(field.Name);
                else throw new NotSupportedException($"Unknown modifier: {operation.Name}");
            }
        }
        return !before.Equals(document);
    }
}
