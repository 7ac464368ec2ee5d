global using ReactiveUI;
global using Splat;
global using Welletec.Cloud.Abstractions;
global using Welletec.Cloud.UI.Models;
