// Stand-in of the host platform SDK's machine definition: named sections kept in one JSON file.
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using BRAVANIA.Core.Cfg;

namespace BRAVANIA.Machine.Configuration;

public interface IActiveMachineDefinition
{
    MachineDefinition Capture();
}

public interface IMachineDocument
{
    MachineDefinitionEdit BeginEdit();

    /// <summary>Writes the edit's definition and returns the new baseline.</summary>
    MachineDefinition Save(MachineDefinitionEdit edit);
}

public sealed record MachineDefinitionEdit(MachineDefinition Definition, MachineDefinition Baseline);

public sealed class MachineDefinition(JsonObject sections)
{
    internal JsonObject Sections => sections;

    /// <summary>Reads a section; a missing section gives a new <typeparamref name="T"/>.</summary>
    public T GetSection<T>(string name) where T : new() => sections[name].Deserialize<T>() ?? new T();

    public void SetSection<T>(string name, T value) => sections[name] = JsonSerializer.SerializeToNode(value);
}

/// <summary>Stand-in: the machine file, read afresh for every copy it hands out.</summary>
public sealed class MachineDocumentFile(string path) : IMachineDocument, IActiveMachineDefinition
{
    public MachineDefinition Capture()
        => new(File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path))!.AsObject() : new JsonObject());

    public MachineDefinitionEdit BeginEdit() => new(Capture(), Capture());

    public MachineDefinition Save(MachineDefinitionEdit edit)
    {
        File.WriteAllText(path, edit.Definition.Sections.ToJsonString(JsonCfgFile.Indented));
        return Capture();
    }
}
