// The static tables ship as readable JSON under data/tables/<asset>.json. Before the game starts they are
// turned into the BinaryFormatter blobs of the bindata bundle with the game's own ObjectSerializer<T>,
// each as the type its loader casts to. A table without a JSON file is left out (its load gives null).
using System;
using System.Collections.Generic;
using System.IO;
using DB;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

public static class StaticData
{
    /// Each table by its asset name, as the type its loader reads.
    static readonly Dictionary<string, Type> s_Tables = new Dictionary<string, Type>
    {
        { "AccountLevelDB", typeof(Dictionary<int, AccountLevelObj>) },
        { "AwakenDB", typeof(List<AwakenObj>) },
        { "BattleDB", typeof(BattleDB.BattleImport) },
        { "ClassDB_UnitClasses", typeof(Dictionary<int, ClassDB.UnitClass>) },
        { "ClassDB_DefaultClassKeys", typeof(List<ClassDB.DefaultUnitKey>) },
        { "CraftingDB", typeof(CraftingDB.cAll) },
        { "FriendshipDB", Private(typeof(FriendshipDB), "FriendshipImport") },
        { "GoldMineDB", typeof(Dictionary<int, GoldMineDB.GoldMineItem>) },
        { "ItemDB_Items", typeof(Dictionary<int, Item>) },
        { "ItemDB_ItemAttributes", typeof(List<ItemAttribute>) },
        { "ItemDB_DailyItemRewards", typeof(List<ItemDB.DailyItemReward>) },
        { "LocTextDB", typeof(Dictionary<string, List<Dictionary<string, string>>>) },
        { "MapDB", typeof(Dictionary<int, MapDB.MapItem>) },
        { "NewUserKeyDB", Private(typeof(NewUserKeyDB), "keyImportObj").MakeArrayType() },
        { "PetDB", typeof(PetDB.petImportObj) },
        { "PvpDB", typeof(PvpDB.pvpObj) },
        { "QuestDB_DailyQuests", typeof(Dictionary<int, QuestDB.QuestDaily>) },
        { "QuestDB_QuestTypes", typeof(QuestDB.QuestType[]) },
        { "QuestDB_QuestGoalTypes", typeof(QuestDB.QuestGoalType[]) },
        { "ResetTimeDB", typeof(List<ResetTimeDB.ResetTime>) },
        { "SideQuestDB", typeof(Dictionary<int, SideQuestDB.SideQuest>) },
        { "StaminaDB", typeof(List<StaminaDB.StaminaCostObj>) },
        { "StoreDB", typeof(StoreDB.StoreImport) },
        { "StoryDB", typeof(List<StoryDB.BattleStory>) },
        { "StoryAvatarDB", typeof(List<StoryAvatarDB.StoryAvatarObj>) },
        { "Character", typeof(Dictionary<string, GSCharacter>) },
        { "Dialogue", typeof(Dictionary<string, GSDialogue>) },
        { "DownloadQueue", typeof(Dictionary<string, GSDownloadQueue>) },
        { "Effect", typeof(Dictionary<string, GSEffect>) },
        { "EffectType", typeof(Dictionary<string, GSEffectType>) },
        { "LevelExperience", typeof(Dictionary<string, GSLevelExperience>) },
        { "LevelUnlock", typeof(Dictionary<string, GSLevelUnlock>) },
        { "LoadingTip", typeof(Dictionary<string, GSLoadingTip>) },
        { "Pet", typeof(Dictionary<string, GSPet>) },
        { "Properties", typeof(Dictionary<string, GSProperties>) },
        { "Quality", typeof(Dictionary<string, GSQuality>) },
        { "Skill", typeof(Dictionary<string, GSSkill>) },
        { "SummonGroup", typeof(Dictionary<string, GSSummonGroup>) },
        { "SummonKey", typeof(Dictionary<string, GSSummonKey>) },
        { "Tooltip", typeof(Dictionary<string, GSTooltip>) },
    };

    /// A table type that its DB class keeps to itself.
    static Type Private(Type owner, string name)
    {
        return owner.GetNestedType(name, System.Reflection.BindingFlags.NonPublic);
    }

    static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings { ContractResolver = new FieldsOnly() };

    /// A row whose class has no parameterless constructor (GSDialogue's looks other tables up) is read by its fields
    /// alone, as the blob keeps it: no constructor runs.
    class FieldsOnly : DefaultContractResolver
    {
        protected override JsonObjectContract CreateObjectContract(Type type)
        {
            JsonObjectContract contract = base.CreateObjectContract(type);
            if (!type.IsValueType && type.GetConstructor(Type.EmptyTypes) == null)
            {
                contract.OverrideCreator = null;
                contract.CreatorParameters.Clear();
                contract.DefaultCreator = () => System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            }
            return contract;
        }
    }

    /// Writes data/bundles/bindata/<asset>.bytes for each data/tables/<asset>.json.
    public static void Build(string dataPath)
    {
        string bundle = Path.Combine(dataPath, "bundles", "bindata");
        Directory.CreateDirectory(bundle);
        foreach (var table in s_Tables)
        {
            string json = Path.Combine(dataPath, "tables", table.Key + ".json");
            if (!File.Exists(json)) continue;
            object value = JsonConvert.DeserializeObject(File.ReadAllText(json), table.Value, s_Settings);
            Type serializer = typeof(ObjectSerializer<>).MakeGenericType(table.Value);
            object instance = Activator.CreateInstance(serializer);
            string blob = Path.Combine(bundle, table.Key + ".bytes");
            File.Delete(blob);
            serializer.GetMethod("SaveSerializedObjectToPath").Invoke(instance, new object[] { value, blob });
        }
    }
}
