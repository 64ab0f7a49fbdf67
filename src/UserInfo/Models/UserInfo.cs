/*
 * Holds the data shapes of the user module. The login request and response classes, and the Themes
 * preference patch, are plain objects with no table mapping. The other classes are Entity
 * Framework entities mapped by [Table] to company, userInfo, menu, rights, roles, roleRights and
 * department. All of them except UserInfoModel have an identity autoid key. UserInfoModel maps the
 * same userInfo table and columns as FrameSDK.User.UserInfo, and it is the type the services in
 * this module query.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace FrameSDK.UserInfo.Models
{
    /// <summary>
    /// Login request carrying lnm, pwd and lan as strings.
    /// </summary>
    public class LoginModel
    {
        public string lnm { get; set; }
        public string pwd { get; set; }
        public string lan { get; set; }
    }

    /// <summary>
    /// Login reply with the user id, name, lan and a token.
    /// </summary>
    public class LoginResultModel
    {
        public string id { get; set; }
        public string name { get; set; }
        public string lan { get; set; }
        public string token { get; set; }

    }

    /// <summary>
    /// Partial preference update. A null member means leave that column as it is. userNo picks the
    /// row to change.
    /// </summary>
    public class Themes
    {
        public string userNo { get; set; }
        public string themes { get; set; }
        /// <summary>
        /// Nullable shorts let a caller tell "not sent" apart from 0. UpdateThemes copies a value
        /// only when HasValue, so bgStyle = 0 is written but null is skipped.
        /// </summary>
        public short? bgStyle { get; set; }
        public short? bgImg { get; set; }
        public short? skin { get; set; }
        public string fontSize { get; set; }
        public string language { get; set; }
        public string menuStyle { get; set; }
    }


    /// <summary>
    /// The database generates autoid through the Identity option, so a new company is added with
    /// autoid left at 0 and gets its value on save.
    /// </summary>
    [Table("company")]
    public class CompanyModel
    {
        [System.ComponentModel.DataAnnotations.Key]
        [DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public long autoid { get; set; }            //序号
        public string companyNo { get; set; }       //单位代号
        public string companyName { get; set; }     //单位名称
        public string fullName { get; set; }        //全称
        public string remark { get; set; }          //备注
    }


    /// <summary>
    /// The key carries no DatabaseGenerated attribute, unlike the other entities here.
    /// </summary>
    [Table("userInfo")]
    public class UserInfoModel
    {
        [System.ComponentModel.DataAnnotations.Key]
        public long autoid { get; set; }            // 序号
        public string userNo { get; set; }          // 用户号
        public string userName { get; set; }        // 用户名
        public string companyNo { get; set; }       // 单位编号
        public string companyName { get; set; }     // 单位名称
        public string deptName { get; set; }        // 部门
        public string pwd { get; set; }             // 用户口令
        public string email { get; set; }           // Email
        public string remark { get; set; }          // 备注信息
        public string roleNo { get; set; }          // 角色编号
        public string roleName { get; set; }        // 角色名称
        public string themes { get; set; }          // 主题色
        /// <summary>
        /// Non-nullable here although Themes sends short?. UpdateThemes therefore casts only after
        /// a null check.
        /// </summary>
        public Int16 bgStyle { get; set; }          // 背景样式
        public Int16 bgImg { get; set; }            // 背景图片
        public Int16 skin { get; set; }             // 皮肤 
        public string fontSize { get; set; }        // 字体大小
        public string language { get; set; }       // 语言偏好
        public string menuStyle { get; set; }       // 菜单样式
        public Int16 status { get; set; }           // 状态值
        public string parityCode { get; set; }      // 校验码
    }

    /// <summary>
    /// One menu entry. Entries form a tree: lev gives the depth, fseq points to the parent's seq
    /// and hasChild flags entries with children.
    /// </summary>
    [Table("menu")]
    public class MenuModel{
        [System.ComponentModel.DataAnnotations.Key]
        [DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public long autoid { get; set; }            // 序号
        public int seq { get; set; }                // 菜单编号 
        public int lev { get; set; }                // 菜单级别 
        /// <summary>
        /// Refers to seq, the menu number, not to autoid.
        /// </summary>
        public int fseq { get; set; }               // 父菜单编号 
        public string menuName { get; set; }        // 菜单名称 
        public string link { get; set; }            // 菜单链接 
        public string rightsNo { get; set; }        // 权限代号 
        /// <summary>
        /// Sorting weight among entries.
        /// </summary>
        public int sort { get; set; }               // 排序重量  
        public bool hasChild { get; set; }          // 是否有下级菜单 
        public string iconName { get; set; }        // 图标名称 
        /// <summary>
        /// A public field rather than a property, so EF Core's property conventions don't map it to
        /// a column. It stays null unless code fills it with the child entries.
        /// </summary>
        public List<MenuModel> child;
    }

    /// <summary>
    /// A permission code and name tied to a module. rightsNo is the same kind of code that
    /// MenuModel.rightsNo holds.
    /// </summary>
    [Table("rights")]
    public class RightsModule
    {
        [System.ComponentModel.DataAnnotations.Key]
        [DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public long autoid { get; set; }            // 序号
        public string rightsNo { get; set; }        // 权限代号 
        public string rightsName { get; set; }      // 权限名称 
        public string moduleNo { get; set; }        // 模块代号 
        public string moduleName { get; set; }      // 模块名称 
        public string remark { get; set; }          // 备注 
    }

    [Table("roles")]
    public class RolesModule
    {
        [System.ComponentModel.DataAnnotations.Key]
        [DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public long autoid { get; set; }            // 序号
        public string roleNo { get; set; }        // 角色编号 
        public string roleName { get; set; }      // 角色名称 
        public string remark { get; set; }          // 备注 
    }

    /// <summary>
    /// Links a role to a permission, system and menu by their names, not by their number columns.
    /// </summary>
    [Table("roleRights")]
    public class RoleRightsModule
    {
        [System.ComponentModel.DataAnnotations.Key]
        [DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public long autoid { get; set; }            // 序号
        public string roleName { get; set; }        // 角色名称 
        public string rightsName { get; set; }      // 权限名称 
        public string systemNo { get; set; }      // 系统编号 
        public string menuName { get; set; }          // 菜单名称 
    }

    /// <summary>
    /// Departments nest through headDeptNo and headDeptName, which name the parent department. The
    /// company is stored as both number and name.
    /// </summary>
    [Table("department")]
    public class DepartmentModel
    {
        [System.ComponentModel.DataAnnotations.Key]
        [DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public long autoid { get; set; }            // 序号
        public string companyNo { get; set; }        // 单位编号 
        public string companyName { get; set; }      // 单位名称 
        public string deptNo { get; set; }      // 部门编号 
        public string deptName { get; set; }          // 部门名称 
        public string headDeptNo { get; set; }      // 上级部门编号 
        public string headDeptName { get; set; }      // 上级部门名称 
        public string remark { get; set; }          // 备注 
    }

}
