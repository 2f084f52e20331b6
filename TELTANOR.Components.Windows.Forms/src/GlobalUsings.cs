global using TELTANOR.Components.Data;
