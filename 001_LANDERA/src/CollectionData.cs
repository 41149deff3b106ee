public class CollectionData : IKeyDefinitionData { public string GetDefinitionKeyName(){return null;} public void DisposeDefinition(){} public void UpdateOutsideLink(){} }
