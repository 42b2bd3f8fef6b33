// 全局using：给没有using行的文件（Views/FileMaterialViewModel.cs、HikMaterialViewModel.cs、
// DicomMaterialViewModel.cs、DicomMaterialView.xaml.cs）用，并统一解决在整个客户端反复出现的名称冲突。
// System.IO不在这里：RealtimeViewModel、MarkWorker里的Path指System.Windows.Shapes.Path。

global using System;
global using System.Collections.Generic;
global using System.Linq;
global using System.Threading;
global using System.Threading.Tasks;
global using System.Windows;
global using System.Windows.Controls;
global using System.Windows.Input;
global using System.Windows.Media;
global using System.Windows.Media.Imaging;
global using Autofac;
global using Caliburn.Micro;
global using SunTaiLibrary;
global using VALNOTEC.Core.Models;
global using VALNOTEC.Widgets;
global using VALNOTEC.Widgets.Controls;

// NLog和Caliburn.Micro都有LogManager；本程序的日志都用NLog。
global using LogManager = NLog.LogManager;

// Models/ObvodexMaterial.cs里的旧模型与VALNOTEC.Core.Models同名；VALNOTEC.Client.Models之外都指后者。
global using MosaicMaterial = VALNOTEC.Core.Models.MosaicMaterial;
global using TextMaterial = VALNOTEC.Core.Models.TextMaterial;
global using VideoBackPlayMaterial = VALNOTEC.Core.Models.VideoBackPlayMaterial;
