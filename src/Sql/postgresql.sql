-- FrameSDK schema for PostgreSQL: the tables of UserInfoContext (both), LoggingContext, and the
-- routines that the services call. Load it into an empty database: psql -f postgresql.sql

-- Users, organisations, menus, rights and roles
create table public."userInfo" (
    autoid bigserial primary key,
    "userNo" varchar(50), "userName" varchar(50), "companyNo" varchar(50), "companyName" varchar(100),
    "deptName" varchar(100), pwd varchar(200), email varchar(200), remark varchar(500),
    "roleNo" varchar(50), "roleName" varchar(50), themes varchar(50),
    "bgStyle" smallint not null default 0, "bgImg" smallint not null default 0, skin smallint not null default 0,
    "fontSize" varchar(20), language varchar(20), "menuStyle" varchar(20),
    status smallint not null default 0, "parityCode" varchar(100)
);
create table public.company (
    autoid bigserial primary key,
    "companyNo" varchar(50), "companyName" varchar(100), "fullName" varchar(200), remark varchar(500)
);
create table public.department (
    autoid bigserial primary key,
    "companyNo" varchar(50), "companyName" varchar(100), "deptNo" varchar(50), "deptName" varchar(100),
    "headDeptNo" varchar(50), "headDeptName" varchar(100), remark varchar(500)
);
create table public."systemInfo" (
    autoid bigserial primary key,
    "systemNo" varchar(50), "systemName" varchar(100), sort integer not null default 0
);
create table public.menu (
    autoid bigserial primary key,
    seq integer not null, fseq integer not null default 0, lev integer not null default 0,
    "menuName" varchar(100), link varchar(200), "iconName" varchar(100), "rightsNo" varchar(50),
    sort integer not null default 0, "hasChild" boolean not null default false,
    "systemNo" varchar(50), "systemName" varchar(100)
);
create table public.rights (
    autoid bigserial primary key,
    "systemNo" varchar(50), "menuName" varchar(100), "rightsName" varchar(100),
    "rightsNo" varchar(50), "moduleNo" varchar(50), "moduleName" varchar(100), remark varchar(500)
);
create table public.module (
    autoid bigserial primary key,
    "systemNo" varchar(50), "moduleNo" varchar(50), "moduleName" varchar(100)
);
create table public.roles (
    autoid bigserial primary key,
    "roleNo" varchar(50) not null unique, "roleName" varchar(100), remark varchar(500)
);
create table public."roleRights" (
    autoid bigserial primary key,
    "roleName" varchar(100), "rightsName" varchar(100), "systemNo" varchar(50), "menuName" varchar(100)
);
create table public.parameter (
    autoid bigserial primary key,
    key varchar(100), value varchar(500), "paramNumber" integer not null default 0
);
create table public."userRoles" (autoid bigserial primary key);
create table public."pageSetting" (autoid bigserial primary key);
create table public."userStore" (autoid bigserial primary key);
create table public."userThemes" (autoid bigserial primary key);
create table public."jobRoles" (autoid bigserial primary key);

-- Logs: one table a level, plus action and login
create table public.trace (
    autoid bigserial primary key,
    "userNo" varchar(50), "userName" varchar(50), system_app varchar(50), controller varchar(100), action varchar(100),
    time timestamp not null default now(), level smallint not null default 0,
    stack text, trace text, info text, message text, "exMessage" text
);
create table public.debug (like public.trace including all);
create table public.info (like public.trace including all);
create table public.warning (like public.trace including all);
create table public.error (like public.trace including all);
create table public.critical (like public.trace including all);
create table public.action (like public.trace including all);
create table public.login (
    autoid bigserial primary key,
    "userNo" varchar(50), "userName" varchar(50), system_app varchar(50),
    time timestamp not null default now(), ip varchar(100), proxy varchar(500), result smallint not null, remark varchar(500)
);

-- One log entry into the table of its level (Microsoft.Extensions.Logging.LogLevel):
-- 0 trace, 1 debug, 2 info, 3 warning, 4 error, 5 critical, 6 (None, FrameLogger.Action) action.
create or replace procedure public.add_log(app varchar, controller varchar, action varchar, uno varchar, uname varchar,
    level integer, stack text, trace text, info text, message varchar, "exMessage" varchar)
language plpgsql as $$
declare
    tbl text := case level when 0 then 'trace' when 1 then 'debug' when 2 then 'info' when 3 then 'warning'
                           when 4 then 'error' when 5 then 'critical' else 'action' end;
begin
    execute format('insert into public.%I ("userNo", "userName", system_app, controller, action, level, stack, trace, info, message, "exMessage")
                    values ($1, $2, $3, $4, $5, $6, $7, $8, $9, $10, $11)', tbl)
        using uno, uname, app, controller, action, level, stack, trace, info, message, "exMessage";
end $$;

create or replace procedure public.add_login_log(app varchar, uno varchar, uname varchar, ip varchar, proxy varchar,
    result smallint, remark varchar)
language sql as $$
    insert into public.login ("userNo", "userName", system_app, ip, proxy, result, remark)
    values (uno, uname, app, ip, proxy, result, remark);
$$;

-- The menus of system sno under parent fseq, ordered by sort, each with its children under
-- "child"; given rname, only the menus that role holds rights on.
create or replace function public.get_menu(sno varchar, fseq integer, rname varchar default null) returns json
language plpgsql stable as $$
begin
    return (select coalesce(json_agg(x order by x.sort), '[]'::json) from (
        select m.autoid, m.seq, m.fseq, m."menuName", m.link, m."iconName", m.sort, m."systemNo", m."systemName",
               public.get_menu(sno, m.seq, rname) child
        from public.menu m
        where m."systemNo" = sno and m.fseq = get_menu.fseq
          and (rname is null or exists (select 1 from public."roleRights" r
                where r."systemNo" = m."systemNo" and r."menuName" = m."menuName" and r."roleName" = rname))) x);
end $$;

-- The same tree, each menu with its rights rows, for assigning rights to roles.
create or replace function public.get_role(sno varchar, rname varchar, fseq smallint) returns json
language plpgsql stable as $$
begin
    return (select coalesce(json_agg(x order by x.sort), '[]'::json) from (
        select m.autoid, m.seq, m.fseq, m."menuName", m.link, m."iconName", m.sort, m."systemNo", m."systemName",
               (select coalesce(json_agg(r order by r.autoid), '[]'::json) from public.rights r
                 where r."systemNo" = m."systemNo" and r."menuName" = m."menuName") rights,
               public.get_role(sno, rname, m.seq::smallint) child
        from public.menu m
        where m."systemNo" = sno and m.fseq = get_role.fseq
          and (rname is null or exists (select 1 from public."roleRights" r
                where r."systemNo" = m."systemNo" and r."menuName" = m."menuName" and r."roleName" = rname))) x);
end $$;

-- Saves a role from sdata (roleNo, roleName, remark): xaction 1 adds, 2 edits. rs is 1 with the
-- saved row in rs1, 472 when an added roleNo exists, 571 when an edited one does not.
create or replace procedure public.s_roles(uno varchar, uname varchar, xaction integer, sdata jsonb,
    inout rs integer, inout rs1 json)
language plpgsql as $$
declare
    saved public.roles;
begin
    if xaction = 1 then
        if exists (select 1 from public.roles where "roleNo" = sdata->>'roleNo') then
            rs := 472;
            return;
        end if;
        insert into public.roles ("roleNo", "roleName", remark)
        values (sdata->>'roleNo', sdata->>'roleName', sdata->>'remark') returning * into saved;
    elsif xaction = 2 then
        update public.roles set "roleName" = sdata->>'roleName', remark = sdata->>'remark'
        where "roleNo" = sdata->>'roleNo' returning * into saved;
        if saved.autoid is null then
            rs := 571;
            return;
        end if;
    end if;
    rs := 1;
    rs1 := row_to_json(saved);
end $$;
