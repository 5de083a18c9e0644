using System.Management;

namespace Selnevel.AdminTool.Panorama
{
}
