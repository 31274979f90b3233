/*
 * Callback that receives a version and a DeploymentModel item to add.
 */
using System;
using QuadaRo.Update.Dialogs;

namespace QuadaRo.Update.Model;

public delegate void DelegateAddDeployment(Version v, DeploymentModel item);
