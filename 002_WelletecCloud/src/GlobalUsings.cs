global using ReactiveUI;
global using Splat;
