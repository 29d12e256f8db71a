global using ApiResult = Installer.Client.ApiClient.ApiResult;
global using ApiUpdate = Installer.Client.ApiClient.ApiUpdate;
global using ApiVersion = Installer.Client.ApiClient.ApiVersion;
