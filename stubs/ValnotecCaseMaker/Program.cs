// Stand-in for the MP4 case maker (ValnotecCaseMaker.exe); not the real maker.
// Usage: ValnotecCaseMaker [--urls http://127.0.0.1:5998]; the client starts it from its own folder
// with one argument of its own, which the stand-in does not use.
using System;
using ValnotecCaseMaker;

var i = Array.IndexOf(args, "--urls");
// Where the client's CaseMakerHub_Address points by default.
CaseMakerHub.Build(i >= 0 && i + 1 < args.Length ? args[i + 1] : "http://127.0.0.1:5998").Run();
