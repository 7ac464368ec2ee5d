global using ReactiveUI;
global using Splat;
global using Welletec.Cloud.Abstractions;
global using Welletec.Cloud.UI.Models;
global using Welletec.Cloud.UI.States;
global using Welletec.Cloud.UI.ViewModels.Toolbar;
